/*
 * Data-access contract for eCTD connection records. It covers a duplicate-name check, insert,
 * update, status update, soft and hard delete, and lookups that include or exclude deleted and
 * disabled rows. It also counts dossiers and sets or reads the machine name in UpdatingBy.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Administration.DataAccess.Interface
{
    public interface IConnectionManagerDBAccess
    {
        /// <summary>
        /// Reports a taken name by throwing, not by a return value.
        /// </summary>
        void CheckExistingEctdConnection(EctdConnection connection);

        bool InsertEctdConnection(EctdConnection connection);

        bool UpdateEctdConnection(EctdConnection connection);

        bool UpdateStatusEctdConnection(EctdConnection connection);

        bool DeleteEctdConnection(int connectionKey);

        bool DeleteEctdConnectionByPhysics(int connectionKey);

        EctdConnection GetEctdConnection(int connectionKey);

        EctdConnection GetEctdConnectionByConnectionKey(int connectionKey);

        /// <summary>
        /// Two overloads: one filtered by database type, one across all types, each with its own
        /// flag for including disabled connections.
        /// </summary>
        IList<EctdConnection> GetAllUnDeletedConnections(DatabaseType databaseType, bool isAll);

        IList<EctdConnection> GetAllUnDeletedConnections(bool includeDisable);

        IList<EctdConnection> GetAllConnections();

        IList<EctdConnection> GetEctdConnections(string connectionNames);

        int CountDossiers(EctdConnection connection);

        int UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName);

        string GeteCTDConnectionUpdatingBy(int connectionKey);
    }
}
