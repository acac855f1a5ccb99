/*
 * Data-access contract for archive repository records. It covers lookups with or without deleted
 * rows, dossier counts, insert, and separate updates of fields, auto-validation and status. It
 * also covers soft and hard delete, the machine name in UpdatingBy, and the last-modify date.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Administration.DataAccess.Interface
{
    public interface IRepositorySettingsDBAccess
    {
        List<ArchiveRepository> GetAllArchiveRepository(bool includeDeleted);

        List<ArchiveRepository> GetArchiveRepositories(string repositoryTypes, string repositoryNames, bool includeDeleted);

        ArchiveRepository GetArchiveRepository(int repositoryKey);

        int CountDossiers(ArchiveRepository repository);

        bool InsertArchiveRepository(ArchiveRepository repository);

        int UpdateArchiveRepository(ArchiveRepository repository);

        int UpdateAutoValidationArchive(ArchiveRepository repository);

        int UpdateStatusRepository(ArchiveRepository repository);

        int DeleteArchiveRepository(int repositoryKey);

        bool DeleteArchiveRepositoryByPhysics(int repositoryKey);

        int UpdateRepositoryUpdatingBy(int repositoryKey, string machineName);

        string GetRepositoryUpdatingBy(int repositoryKey);

        /// <summary>
        /// date is nullable, so null can be passed.
        /// </summary>
        int UpdateArchiveRepositoryLastModifyDate(int repositoryKey, DateTime? date);

        /// <summary>
        /// Keyed by machine name, not by record, and applies to both repositories and eCTD
        /// connections.
        /// </summary>
        void ResetRepositoriesAndConnectionsUpdatingBy(string machineName);
    }
}
