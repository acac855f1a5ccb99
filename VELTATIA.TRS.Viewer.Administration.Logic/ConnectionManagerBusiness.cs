/*
 * Wraps a connection-manager data access object so that callers get plain results instead of
 * exceptions for eCTD connection records. Each operation forwards to the injected data access
 * object and returns false, null or -1 when none was injected; most operations also log any
 * exception and return that same failure value. GetConnections filters the fetched list, and
 * ConnectionSecurity converts the password fields on a connection in place. TestDBConnection goes
 * through the separate AccessDal instead. No state is held beyond the two injected dependencies,
 * so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity.DossierView;

using log4net;


namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    public class ConnectionManagerBusiness : IConnectionManagerBusiness
    {
        #region Private Members

        /// <summary>
        /// Target of every record operation below; when it is null, each method returns its failure
        /// value instead of throwing.
        /// </summary>
        IConnectionManagerDBAccess _dbAccess = null;
        /// <summary>
        /// Used only by TestDBConnection to build a connection object from a raw connection string,
        /// and it is not null-checked there.
        /// </summary>
        AccessDal _conDBAccess = null;
        private static ILog _log = LogManager.GetLogger(typeof(ConnectionManagerBusiness));

        #endregion

        #region Construstors

        public ConnectionManagerBusiness(IConnectionManagerDBAccess dbAccess, AccessDal condbAccess)
        {
            this._dbAccess = dbAccess;
            this._conDBAccess = condbAccess;
        }

        #endregion

        #region IConnectionManagerBusiness Members

        /// <summary>
        /// This operation has no result and no exception handling, so anything the data access call
        /// throws reaches the caller. When no data access object is present, the call does nothing.
        /// </summary>
        public void CheckExistingEctdConnection(EctdConnection connection)
        {
            if (this._dbAccess != null)
            {
                this._dbAccess.CheckExistingEctdConnection(connection);
            }
        }

        public bool InsertEctdConnection(EctdConnection connection)
        {
            if (this._dbAccess == null)
                return false;

            // A false result means either that the data access layer reported failure or that it
            // threw, and the exception goes only to the log. The same pattern repeats in the
            // record operations below.
            try
            {
                return this._dbAccess.InsertEctdConnection(connection);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in InsertEctdConnection: " + e.Message, e);
                return false;
            }
        }

        public bool DeleteEctdConnection(int connectionKey)
        {
            if (this._dbAccess == null)
                return false;

            try
            {
                return this._dbAccess.DeleteEctdConnection(connectionKey);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in DeleteEctdConnection: " + e.Message, e);
                return false;
            }
        }

        public bool DeleteEctdConnectionByPhysics(int connectionKey)
        {
            if (this._dbAccess == null)
                return false;

            try
            {
                return this._dbAccess.DeleteEctdConnectionByPhysics(connectionKey);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in DeleteEctdConnectionByPhysics: " + e.Message, e);
                return false;
            }
        }

        public bool UpdateEctdConnection(EctdConnection connection)
        {
            if (this._dbAccess == null)
                return false;

            try
            {
                return this._dbAccess.UpdateEctdConnection(connection);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in UpdateEctdConnection: " + e.Message, e);
                return false;
            }
        }

        public bool UpdateStatusEctdConnection(EctdConnection connection)
        {
            if (this._dbAccess == null)
                return false;

            try
            {
                return this._dbAccess.UpdateStatusEctdConnection(connection);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in UpdateStatusEctdConnection: " + e.Message, e);
                return false;
            }
        }
        /// <summary>
        /// Null comes back both when no data access object is present and when the lookup throws,
        /// so null alone does not mean the key was not found.
        /// </summary>
        public EctdConnection GetEctdConnection(int connectionKey)
        {
            if (this._dbAccess == null)
                return null;

            try
            {
                return this._dbAccess.GetEctdConnection(connectionKey);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in GetEctdConnection: " + e.Message, e);
                return null;
            }
        }
        /// <summary>
        /// get specific connection using connection Key field of table instead of pk. This is because pk is now guid.
        /// </summary>
        /// <param name="connectionKey"></param>
        /// <returns></returns>
        public EctdConnection GetEctdConnectionByConnectionKey(int connectionKey)
        {
            if (this._dbAccess == null)
                return null;

            try
            {
                return this._dbAccess.GetEctdConnectionByConnectionKey(connectionKey);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in GetEctdConnection: " + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Both arguments are passed through unchanged, and all filtering by them happens in the
        /// data access layer.
        /// </summary>
        public IList<EctdConnection> GetAllUnDeletedConnections(DatabaseType databaseType, bool isAll)
        {
            if (this._dbAccess == null)
                return null;

            try
            {
                return this._dbAccess.GetAllUnDeletedConnections(databaseType, isAll);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in GetAllUnDeletedConnections: " + e.Message, e);
                return null;
            }
        }

        public IList<EctdConnection> GetAllUnDeletedConnections(bool includeDisable)
        {
            if (this._dbAccess == null)
                return null;

            try
            {
                return this._dbAccess.GetAllUnDeletedConnections(includeDisable);
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in GetAllUnDeletedConnections: " + e.Message, e);
                return null;
            }
        }

        public IList<EctdConnection> GetAllConnections()
        {
            if (this._dbAccess == null)
                return null;

            try
            {
                return this._dbAccess.GetAllConnections();
            }
            catch (System.Exception e)
            {
                _log.Error("An error occurs in GetAllConnections: " + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Gets the connections.
        /// </summary>
        /// <param name="connectionNames">The connection names.</param>
        /// <returns>The connections.</returns>
        /// <remarks></remarks>
        public IList<EctdConnection> GetConnections(string connectionNames)
        {
            if (this._dbAccess == null)
                return null;

            // Declared outside the try so that whatever was assigned before a failure is still
            // returned: null if the fetch threw, or the unfiltered list if the filtering threw.
            IList<EctdConnection> pEctdConnectionList = null;
            try
            {
                pEctdConnectionList = this._dbAccess.GetEctdConnections(connectionNames);
                if (pEctdConnectionList!=null && pEctdConnectionList.Count>0)
                {
                    // Keeps every connection not flagged as deleted, and keeps a deleted one only
                    // while at least one dossier is still counted for it; because ||
                    // short-circuits, CountDossiers runs only for deleted entries. Example: A
                    // live, B deleted with 2 dossiers and C deleted with 0 gives A and B.
                    pEctdConnectionList = pEctdConnectionList.Where(e => e.IsDeleted == false ||
                                                   this._dbAccess.CountDossiers(e) > 0).ToList();

                }
            }
            catch (Exception exc)
            {
                string sErrorMessage = string.Format("Error occurred while trying to get connections. Connection Names: '{0}'", connectionNames);
                _log.Error(sErrorMessage, exc);
            }
            return pEctdConnectionList;
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Rewrites the password fields in place: isEncrypt true takes EncryptValue and false takes
        /// DecryptValue, and the DesEncode flag is false and true respectively. DBPassword is
        /// paired with DBUser, while EctdPassword and UserPassword are both paired with EctdUser,
        /// so both directions pass identical arguments apart from the flag.
        /// </summary>
        public void ConnectionSecurity(ref EctdConnection connection, bool isEncrypt)
        {
            if (connection == null)
                return;

            try
            {
                if (isEncrypt)
                {
                    connection.DBPassword = new DesEncode(connection.DBPassword, false, connection.DBUser).EncryptValue;
                    connection.EctdPassword = new DesEncode(connection.EctdPassword, false, connection.EctdUser).EncryptValue;

                    // UserPassword is optional, and a null or empty value is left untouched,
                    // whereas DBPassword and EctdPassword are always converted.
                    if (!string.IsNullOrEmpty(connection.UserPassword))
                    {
                        connection.UserPassword = new DesEncode(connection.UserPassword, false, connection.EctdUser).EncryptValue;
                    }
                }
                else
                {
                    connection.DBPassword = new DesEncode(connection.DBPassword, true, connection.DBUser).DecryptValue;
                    connection.EctdPassword = new DesEncode(connection.EctdPassword, true, connection.EctdUser).DecryptValue;

                    if (!string.IsNullOrEmpty(connection.UserPassword))
                    {
                        connection.UserPassword = new DesEncode(connection.UserPassword, true, connection.EctdUser).DecryptValue;
                    }
                }
            }
            catch (System.Exception e)
            {
                // If one conversion throws, the fields before it stay converted and the later ones
                // keep their old values; the caller receives no signal because the error is only
                // logged.
                _log.Error("An error occurs in ConnectionSecurity: " + e.Message, e);
            }
        }

        /// <summary>
        /// -1 signals that no data access object is present; otherwise the data access result is
        /// returned as is, and exceptions are not caught here.
        /// </summary>
        public int UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName)
        {
            if (this._dbAccess == null)
                return -1;

            return this._dbAccess.UpdateCTDConnectionUpdatingBy(connectionKey, machineName);
        }

        public string GeteCTDConnectionUpdatingBy(int connectionKey)
        {
            if (this._dbAccess == null)
                return null;

            return this._dbAccess.GeteCTDConnectionUpdatingBy(connectionKey);
        }

        /// <summary>
        /// Returns true only once OpenConnection completes; a failure to build or open the
        /// connection reaches the caller as an exception, never as false.
        /// </summary>
        public bool TestDBConnection(string connectionString)
        {
            VELTATIA.TRS.Viewer.DataAccess.Interface.IVwrDbConnection testIDbConnection = this._conDBAccess.GetConnectionInstance(connectionString);
            testIDbConnection.OpenConnection();
            return true;
        }

        #endregion
    }
}
