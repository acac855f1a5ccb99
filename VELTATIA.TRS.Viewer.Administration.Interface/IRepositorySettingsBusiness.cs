/*
 * Business layer over the archive repository settings, mostly matching RepositorySettingsDBAccess:
 * lists with or without soft-deleted rows or filtered by comma-separated types and names, single
 * lookups, insert, update, both kinds of delete, the auto-validation and status updates, the
 * UpdatingBy claim and LastModifyDate.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IRepositorySettingsBusiness
    {
        List<ArchiveRepository> GetArchiveRepositoryList(bool includeDeleted);
        List<ArchiveRepository> GetArchiveRepositories(string repositoryTypes, string repositoryNames, bool includeDeleted);
        List<ArchiveRepository> GetCertainTypeRepositories(string archiveType);
        List<ArchiveRepository> GetAllArchiveRepositories();
        bool InsertRepository(ArchiveRepository repository);
        bool DeleteRepository(int repositoryKey);
        bool DeleteRepositoryByPhysics(int repositoryKey);
        bool UpdateRepository(ArchiveRepository repository);
        bool UpdateAutoValidationArchive(ArchiveRepository repository);
        bool UpdateStatusRepository(ArchiveRepository repository);
        /// <summary>
        /// Returns an int, unlike the bool results of the other writes here.
        /// </summary>
        int UpdateRepositoryUpdatingBy(int repositoryKey, string machineName);
        string GetRepositoryUpdatingBy(int repositoryKey);
        ArchiveRepository GetArchiveRepository(int repositoryKey);
        List<string> GetAllSharePointType();
        bool UpdateArchiveRepositoryLastModifyDate(int repositoryKey, DateTime? date);
        void ResetRepositoriesAndConnectionsUpdatingBy(string machineName);
    }
}
