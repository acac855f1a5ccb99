/*
 * Declares the management of eCTD database connections: checking, inserting, updating, two kinds
 * of delete, status updates, lookups and listings, the UpdatingBy claim a machine holds on a
 * connection, and testing a connection string.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IConnectionManagerBusiness
    {
        void CheckExistingEctdConnection(EctdConnection connection);
        bool InsertEctdConnection(EctdConnection connection);
        bool DeleteEctdConnection(int connectionKey);
        bool DeleteEctdConnectionByPhysics(int connectionKey);
        bool UpdateEctdConnection(EctdConnection connection);
        bool UpdateStatusEctdConnection(EctdConnection connection);
        EctdConnection GetEctdConnection(int connectionKey);
        EctdConnection GetEctdConnectionByConnectionKey(int connectionKey);
        /// <summary>
        /// Two overloads: one filters by DatabaseType with an isAll flag, the other takes
        /// includeDisable.
        /// </summary>
        IList<EctdConnection> GetAllUnDeletedConnections(DatabaseType databaseType, bool isAll);
        IList<EctdConnection> GetAllUnDeletedConnections(bool includeDisable);
        IList<EctdConnection> GetAllConnections();
        IList<EctdConnection> GetConnections(string connectionNames);
        /// <summary>
        /// The connection is passed by ref, so the caller's variable may be replaced; isEncrypt
        /// selects the mode.
        /// </summary>
        void ConnectionSecurity(ref EctdConnection connection, bool isEncrypt);
        int UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName);
        string GeteCTDConnectionUpdatingBy(int connectionKey);
        bool TestDBConnection(string connectionString);
    }
}
