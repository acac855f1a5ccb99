/*
 * Exposes administration operations (password policy, archive repositories, DMS and Tortenex
 * correspondence settings, eCTD connections, subtypes and submission gateway settings) as one
 * service, forwarding each call to a business object resolved from DIContainerAccess. Data-access
 * objects are resolved lazily and cached in instance fields, one resolved with true (the
 * transactional variant) and one with false, so all business objects built during the life of one
 * service instance share at most two data-access objects per area. Business objects are resolved
 * anew on every call and receive the cached data-access object, and in some areas CurrentUser, as
 * constructor arguments. Most methods log failures through the shared static logger and rethrow.
 * The correspondence read methods, the Tortenex update and the connection test instead return an
 * empty list or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using log4net;

using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;


namespace VELTATIA.TRS.Viewer.Administration.Service.Impl
{
    public partial class AdministrationService : BaseService, IAdministrationService
    {
        /// <summary>
        /// Static log4net logger shared by every instance; each catch block below writes to it with
        /// a message naming the failed operation before rethrowing or returning a fallback value.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(AdministrationService));

        /// <summary>
        /// Pair of cached config data-access objects, one per mode; each stays null until
        /// GetConfigDBAccess first asks for its mode and is then reused for the life of this
        /// service instance.
        /// </summary>
        private IConfigDBAccess _configDBAccessWithoutTransaction = null;
        private IConfigDBAccess _configDBAccessWithTransaction = null;
        /// <summary>
        /// Returns the cached config data-access object for the requested mode, resolving it on
        /// first use with a single boolean constructor argument (true for the transactional field,
        /// false otherwise). The two modes never share an instance. If the container hands back
        /// null, the field stays null and the next call resolves again. The password, Documentum,
        /// correspondence and submission gateway business objects are all built over this access.
        /// </summary>
        private IConfigDBAccess GetConfigDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                // Only the first transactional request reaches the container; later ones return
                // the stored object.
                if (_configDBAccessWithTransaction == null)
                {
                    _configDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object>() { true });
                }
                return _configDBAccessWithTransaction;
            }
            else
            {
                if (_configDBAccessWithoutTransaction == null)
                {
                    _configDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object>() { false });
                }
                return _configDBAccessWithoutTransaction;
            }
        }

        #region Password Setting

        /// <summary>
        /// Builds a fresh password settings business object on every call, handing it the config
        /// data-access object for the requested mode; no business instance is kept between calls.
        /// </summary>
        private IPasswordSettingsBusiness GetPasswordSettingsBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<IPasswordSettingsBusiness>(new List<object>() { this.GetConfigDBAccess(isTransaction) });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Password Settings Business.", ex);
                // The helper logs and rethrows, and so does the public method that called it, so
                // one resolution failure produces two log entries with different messages.
                throw ex;
            }
        }

        /// <summary>
        /// Get Password Settings
        /// </summary>
        /// <returns>Password Settings</returns>
        public PasswordSettings GetPasswordSettings()
        {
            try
            {
                // Reads through the non-transactional config access.
                return this.GetPasswordSettingsBusiness().GetPasswordSettings();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Password Settings.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update VELVOVOConfigs
        /// </summary>
        /// <param name="velvovoConfigs">List of VELVOVOConfigs</param>
        /// <returns>Updated successfully or not</returns>
        public bool UpdateVELVOVOConfigs(List<VELVOVOConfig> velvovoConfigs)
        {
            try
            {
                // Passes true, so the update goes through the transactional config access object,
                // which is cached separately from the one the read methods in this region use.
                return this.GetPasswordSettingsBusiness(true).UpdateVELVOVOConfigs(velvovoConfigs);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update VELVOVOConfigs.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Check the New Password against the Previous Password List
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="passwordSettings">Password Settings</param>
        /// <param name="password">Password</param>
        /// <returns>Whether the password passes the Previous Password check</returns>
        public bool CheckPreviousPassword(TrsVwrUser user, PasswordSettings passwordSettings, string password)
        {
            try
            {
                // Also called by GetErrorMessageFromPasswordValidation, so a failure in the
                // history check raised there is logged once here and once more by that caller.
                return this.GetPasswordSettingsBusiness().CheckPreviousPassword(user, passwordSettings, password);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Check Previous Password.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Error Message From Password Validation
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="passwordSettings">Password Settings</param>
        /// <param name="password">Password</param>
        /// <param name="errorMsg">Error Message</param>
        /// <returns>List of Error Message</returns>
        public List<string> GetErrorMessageFromPasswordValidation(TrsVwrUser user, PasswordSettings passwordSettings, string password, string errorMsg)
        {
            try
            {
                IPasswordValidationBusiness PasswordValidationBusiness;
                // The validator is resolved per call with three constructor arguments in this
                // order: the field label "Password", the candidate password and the settings; it
                // holds the error list returned at the end.
                PasswordValidationBusiness = DIContainerAccess.Instance.Resolve<IPasswordValidationBusiness>(new List<object>() {
                    "Password",
                    password,
                    passwordSettings
                });

                // Rule checks run first, and their result decides whether the history check runs
                // at all.
                bool IsValid = PasswordValidationBusiness.Validate();

                // History is consulted only for a non-empty password that already passed the
                // rules, so an empty password, or one that fails any rule, returns only the rule
                // errors and never reaches CheckPreviousPassword.
                if (!String.IsNullOrEmpty(password) && IsValid)
                {
                    // Check the New Password is in Previous Password List or Not
                    IsValid = this.CheckPreviousPassword(user, passwordSettings, password);

                    if (!IsValid)
                    {
                        // errorMsg is a format string whose {0} receives
                        // passwordSettings.PreviousPasswords; for example "Cannot reuse any of the
                        // last {0} passwords" with PreviousPasswords 5 becomes "Cannot reuse any
                        // of the last 5 passwords".
                        PasswordValidationBusiness.AddValidationErrors(string.Format(errorMsg, passwordSettings.PreviousPasswords));
                    }
                }

                // If the history check passed or was skipped, nothing was added here, so the list
                // holds only what Validate recorded.
                return PasswordValidationBusiness.GetValidationErrors();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Error Message From Password Validation.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the password expiration information.
        /// </summary>
        /// <param name="lastPasswordChangeDate">Last password change date.</param>
        /// <param name="passwordExpirationDays">Password expiration days.</param>
        /// <param name="passwordExpiryWarning">Password expiry warning.</param>
        /// <returns>
        /// the password expiration information
        /// </returns>
        public PasswordExpiration GetsPasswordExpirationInfo(DateTime lastPasswordChangeDate, int passwordExpirationDays, int passwordExpiryWarning)
        {
            try
            {
                // The expiration computation from the change date, the expiry day count and the
                // warning day count is done by the business object; this method adds only logging.
                return this.GetPasswordSettingsBusiness().GetsPasswordExpirationInfo(lastPasswordChangeDate, passwordExpirationDays, passwordExpiryWarning);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Gets Password Expiration Info.", ex);
                throw ex;
            }
        }

        #endregion

        #region Archive Repository

        /// <summary>
        /// Repository settings data-access objects, cached per mode like the config access but
        /// independent of it, so repository work never shares a data-access instance with the
        /// password or correspondence areas.
        /// </summary>
        private IRepositorySettingsDBAccess _repositorySettingsDBAccessWithoutTransaction = null;
        private IRepositorySettingsDBAccess _repositorySettingsDBAccessWithTransaction = null;
        /// <summary>
        /// Same lazy per-mode caching as GetConfigDBAccess, for the repository settings store.
        /// </summary>
        private IRepositorySettingsDBAccess GetRepositorySettingsDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                if (_repositorySettingsDBAccessWithTransaction == null)
                {
                    _repositorySettingsDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IRepositorySettingsDBAccess>(new List<object>() { true });
                }
                return _repositorySettingsDBAccessWithTransaction;
            }
            else
            {
                if (_repositorySettingsDBAccessWithoutTransaction == null)
                {
                    _repositorySettingsDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IRepositorySettingsDBAccess>(new List<object>() { false });
                }
                return _repositorySettingsDBAccessWithoutTransaction;
            }
        }

        /// <summary>
        /// Resolves a new repository settings business object per call around the cached repository
        /// data-access object; failures are logged here and again by the calling public method.
        /// </summary>
        private IRepositorySettingsBusiness GetRepositorySettingsBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<IRepositorySettingsBusiness>(new List<object>() { this.GetRepositorySettingsDBAccess(isTransaction) });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Repository Settings Business.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Insert TrsVudArchiveRepository
        /// </summary>
        /// <param name="repository">ArchiveRepository</param>
        /// <returns>Inserted successfully or not</returns>
        public bool InsertRepository(ArchiveRepository repository)
        {
            try
            {
                // Inserts through the non-transactional access. In this region only the physical
                // delete, the two updating-by methods and the last-modify-date update pass true.
                return this.GetRepositorySettingsBusiness().InsertRepository(repository);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Insert Repository.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update TrsVudArchiveRepository
        /// </summary>
        /// <param name="repository">ArchiveRepository</param>
        /// <returns>Updated successfully or not</returns>
        public bool UpdateRepository(ArchiveRepository repository)
        {
            try
            {
                return this.GetRepositorySettingsBusiness().UpdateRepository(repository);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Repository.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update AutoValidation TrsVudArchiveRepository
        /// </summary>
        /// <param name="repository">ArchiveRepository</param>
        /// <returns>Updated successfully or not</returns>
        public bool UpdateAutoValidationRepository(ArchiveRepository repository)
        {
            try
            {
                // The public name says Repository but the business call is
                // UpdateAutoValidationArchive; the failure text is the same as UpdateRepository's,
                // so log lines alone do not tell the two apart.
                return this.GetRepositorySettingsBusiness().UpdateAutoValidationArchive(repository);
            }

            catch (Exception ex)
            {
                _log.Error("Cannot Update Repository.", ex);
                throw ex;
            }

        }

        /// <summary>
        /// Update Freeze Status TrsVudArchiveRepository
        /// </summary>
        /// <param name="repository">ArchiveRepository</param>
        /// <returns>Updated successfully or not</returns>
        public bool UpdateStatusRepository(ArchiveRepository repository)
        {
            try
            {
                // Freeze status change, non-transactional like the other plain updates.
                return this.GetRepositorySettingsBusiness().UpdateStatusRepository(repository);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Freeze Status Repository Repository.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete TrsVudArchiveRepository
        /// </summary>
        /// <param name="repositoryKey">Repository ID</param>
        /// <returns>Deleted successfully or not</returns>
        public bool DeleteRepository(int repositoryKey)
        {
            try
            {
                // Non-transactional, unlike DeleteRepositoryByPhysics below, which goes through
                // the transactional repository access.
                return this.GetRepositorySettingsBusiness().DeleteRepository(repositoryKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete Repository.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete Repository By Physics
        /// </summary>
        /// <param name="repositoryKey">Repository Key</param>
        /// <returns>Deleted successfully or not</returns>
        public bool DeleteRepositoryByPhysics(int repositoryKey)
        {
            try
            {
                // Uses the transactional repository access, the same cached object the updating-by
                // methods use, so these calls share one data-access instance within this service
                // instance.
                return this.GetRepositorySettingsBusiness(true).DeleteRepositoryByPhysics(repositoryKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete Repository By Physics.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update Repository Updating By
        /// </summary>
        /// <param name="repositoryKey">Repository Key</param>
        /// <param name="machineName">Machine Name</param>
        /// <returns>Affected Row</returns>
        public int UpdateRepositoryUpdatingBy(int repositoryKey, string machineName)
        {
            try
            {
                // Records machineName as the updating marker on the repository and returns the
                // affected row count reported by the business object; markers held by a machine
                // are reset in bulk through ResetRepositoriesAndConnectionsUpdatingBy.
                return this.GetRepositorySettingsBusiness(true).UpdateRepositoryUpdatingBy(repositoryKey, machineName);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Repository Updating By.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Repository Updating By
        /// </summary>
        /// <param name="repositoryKey">Repository Key</param>
        /// <returns>Mark User</returns>
        public string GetRepositoryUpdatingBy(int repositoryKey)
        {
            try
            {
                // Reads the marker through the transactional access too, so a read after
                // UpdateRepositoryUpdatingBy in the same service instance uses the same
                // data-access object as the write.
                return this.GetRepositorySettingsBusiness(true).GetRepositoryUpdatingBy(repositoryKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Repository Updating By.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Certain Type Repositories
        /// </summary>
        /// <param name="archiveType">Archive Type</param>
        /// <returns>Certain Type Repositories</returns>
        public List<ArchiveRepository> GetCertainTypeRepositories(string archiveType)
        {
            try
            {
                // archiveType is passed through unchanged; all filtering happens in the business
                // object.
                return this.GetRepositorySettingsBusiness().GetCertainTypeRepositories(archiveType);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Certain Type Repositories.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get All TrsVudArchiveRepositories
        /// </summary>
        /// <returns>ArchiveRepository List</returns>
        public List<ArchiveRepository> GetAllArchiveRepositories()
        {
            try
            {
                // The failure text here is the same as GetCertainTypeRepositories', so a log
                // search for it matches failures from either method.
                return this.GetRepositorySettingsBusiness().GetAllArchiveRepositories();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Certain Type Repositories.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get ArchiveRepository by Repository key
        /// </summary>
        /// <param name="repositoryKey">Repository key</param>
        /// <returns>Archive Repository</returns>
        public ArchiveRepository GetArchiveRepository(Int32 repositoryKey)
        {
            try
            {
                // What comes back for a key with no repository is decided by the business object.
                return this.GetRepositorySettingsBusiness().GetArchiveRepository(repositoryKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Archive Repository.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Archive Repository List
        /// </summary>
        /// <returns>Archive Repository List</returns>
        public List<ArchiveRepository> GetArchiveRepositoryList(bool isIncludingDeletedRep)
        {
            try
            {
                // isIncludingDeletedRep is forwarded as is; the business object decides whether
                // deleted repositories appear in the list.
                return this.GetRepositorySettingsBusiness().GetArchiveRepositoryList(isIncludingDeletedRep);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Archive Repository List.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Archive Repository List By Repository Name
        /// </summary>
        /// <param name="repositoryTypes">Repository Types</param>
        /// <param name="repositoryNames">Repository Names</param>
        /// <param name="isIncludingDeletedRep">Including Deleted Repository</param>
        /// <returns>Archive Repository List</returns>
        public List<ArchiveRepository> GetArchiveRepositories(string repositoryTypes, string repositoryNames, bool isIncludingDeletedRep)
        {
            try
            {
                // Type and name filters each arrive as one string and are forwarded unparsed
                // together with the deleted-repository flag.
                return this.GetRepositorySettingsBusiness().GetArchiveRepositories(repositoryTypes, repositoryNames, isIncludingDeletedRep);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Archive Repositories.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update Repository Last Modify Date
        /// </summary>
        /// <param name="repositoryKey">Repository Key</param>
        /// <param name="date">Date</param>
        /// <returns>Update successfully or not</returns>
        public bool UpdateArchiveRepositoryLastModifyDate(Int32 repositoryKey, DateTime? date)
        {
            try
            {
                // Transactional access; a null date is forwarded unchanged.
                return this.GetRepositorySettingsBusiness(true).UpdateArchiveRepositoryLastModifyDate(repositoryKey, date);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Repository Last Modify Date.", ex);
                throw ex;
            }
        }

        #endregion

        #region DMSConfiguration

        /// <summary>
        /// Resolves the Documentum configuration business with the config access and CurrentUser as
        /// constructor arguments; its failure text reuses the correspondence settings wording, so
        /// log searches for this area must use that message.
        /// </summary>
        private IDocumentumConfigurationBusiness GetDocumentumConfigurationBusiness(bool isTransaction = false)
        {

            try
            {
                return DIContainerAccess.Instance.Resolve<IDocumentumConfigurationBusiness>(new List<object>() { this.GetConfigDBAccess(isTransaction), CurrentUser });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Correspondence Settings Business.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Web top Information from Revised Setting page
        /// </summary>
        /// <param name="volume">Volume</param>
        /// <returns>Result of Database</returns>
        public string GetWebtopInformation(string volume)
        {
            try
            {
                // Returns the stored webtop information for the given volume exactly as the
                // business object produces it.
                return GetDocumentumConfigurationBusiness().GetWebtopInformation(volume);
            }
            catch (Exception ex)
            {
                _log.Error("Fail to Get Web top Information", ex);
                throw ex;
            }
        }

        /// <summary>
        /// save setting for DMS Configuration
        /// </summary>
        /// <param name="webtopServer">webtop Server</param>
        /// <param name="webtopPort">webtop Port</param>
        /// <param name="webtopUrl">webtop Url</param>
        /// <param name="volumeName">volume Name</param>
        /// <returns>Result of Database</returns>
        public bool SaveSetting(String webtopServer, String webtopPort, String webtopUrl, String volumeName)
        {
            try
            {
                // All four values are strings, the port included, and are forwarded without
                // checks; this write uses the non-transactional config access.
                return GetDocumentumConfigurationBusiness().SaveSetting(webtopServer, webtopPort, webtopUrl, volumeName);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get DMS Config Setting.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// To return a elment contains DMS Config 
        /// </summary>
        /// <returns>XElement</returns>
        public XElement GetDmsConfigureElement()
        {
            try
            {
                // The XElement is built by the business object; its failure text is the same as
                // SaveSetting's.
                return GetDocumentumConfigurationBusiness().GetDmsConfigureElement();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get DMS Config Setting.", ex);
                throw ex;
            }
        }
        #endregion

        #region eCTD Connection Manager

        /// <summary>
        /// Connection manager data-access objects, a third independent pair of per-mode caches.
        /// </summary>
        private IConnectionManagerDBAccess _connectionManagerDBAccessWithoutTransaction = null;
        private IConnectionManagerDBAccess _connectionManagerDBAccessWithTransaction = null;
        /// <summary>
        /// Lazy per-mode resolution as in GetConfigDBAccess, for eCTD connection storage.
        /// </summary>
        private IConnectionManagerDBAccess GetConnectionManagerDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                if (_connectionManagerDBAccessWithTransaction == null)
                {
                    _connectionManagerDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IConnectionManagerDBAccess>(new List<object>() { true });
                }
                return _connectionManagerDBAccessWithTransaction;
            }
            else
            {
                if (_connectionManagerDBAccessWithoutTransaction == null)
                {
                    _connectionManagerDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IConnectionManagerDBAccess>(new List<object>() { false });
                }
                return _connectionManagerDBAccessWithoutTransaction;
            }
        }

        /// <summary>
        /// New connection manager business per call over the cached connection data-access object.
        /// </summary>
        private IConnectionManagerBusiness GetConnectionManagerBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<IConnectionManagerBusiness>(new List<object>() { this.GetConnectionManagerDBAccess(isTransaction) });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Connection Manager Business.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Check Existing eCTD Connection.
        /// </summary>
        /// <param name="connection">Connection</param>
        public void CheckExistingEctdConnection(EctdConnection connection)
        {
            try
            {
                // Has no return value, so any outcome the business object signals as an exception
                // is logged here and rethrown to the caller.
                this.GetConnectionManagerBusiness().CheckExistingEctdConnection(connection);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Check Exiting Connection.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Insert TrsVudEctdConnection
        /// </summary>
        /// <param name="connection">EctdConnection</param>
        /// <returns>Inserted successfully or not</returns>
        public bool InsertEctdConnection(EctdConnection connection)
        {
            try
            {
                return this.GetConnectionManagerBusiness().InsertEctdConnection(connection);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Insert EctdConnection.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get All unDeleted Connections by DatabaseType 
        /// </summary>
        /// <param name="databaseType">Database Type</param>
        /// <param name="isAll">Is All</param>
        /// <returns>Connections</returns>
        public List<EctdConnection> GetAllUnDeletedConnections(DatabaseType databaseType, bool isAll)
        {
            try
            {
                // Copies the result into a new List owned by the caller, so changes to it do not
                // touch the collection the business object returned.
                return new List<EctdConnection>(this.GetConnectionManagerBusiness().GetAllUnDeletedConnections(databaseType, isAll));
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get All UnDeleted Connections.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get EctdConnection by connection ID
        /// </summary>
        /// <param name="connectionKey">connection key</param>
        /// <returns>Archive EctdConnection</returns>
        public EctdConnection GetEctdConnection(Int32 connectionKey)
        {
            try
            {
                return this.GetConnectionManagerBusiness().GetEctdConnection(connectionKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get EctdConnection.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Ectd Connection By ConnectionKey
        /// </summary>
        /// <param name="connectionKey">Connection Key</param>
        /// <returns>Ectd Connection</returns>
        public EctdConnection GetEctdConnectionByConnectionKey(int connectionKey)
        {
            try
            {
                // Calls GetEctdConnectionByConnectionKey rather than GetEctdConnection; both take
                // the key and log the same failure text, and any difference between them lies in
                // the business object.
                return this.GetConnectionManagerBusiness().GetEctdConnectionByConnectionKey(connectionKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get EctdConnection.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get EctdConnection by connection Name
        /// </summary>
        /// <param name="connectionNames">connection key</param>
        /// <returns>Archive connection</returns>
        public IList<EctdConnection> GetEctdConnections(string connectionNames)
        {
            try
            {
                // connectionNames is a single string handed unparsed to GetConnections; the result
                // is returned without copying.
                return this.GetConnectionManagerBusiness().GetConnections(connectionNames);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get EctdConnection.", ex);
                throw ex;
            }

        }

        /// <summary>
        /// Update EctdConnection
        /// </summary>
        /// <param name="connection">EctdConnection</param>
        /// <returns>Updated successfully or not</returns>
        public bool UpdateEctdConnection(EctdConnection connection)
        {
            try
            {
                // Non-transactional, like the insert and status update.
                return this.GetConnectionManagerBusiness().UpdateEctdConnection(connection);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update EctdConnection.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update Enable Status EctdConnection
        /// </summary>
        /// <param name="connection">EctdConnection</param>
        /// <returns>Updated successfully or not</returns>
        public bool UpdateStatusEctdConnection(EctdConnection connection)
        {
            try
            {
                return this.GetConnectionManagerBusiness().UpdateStatusEctdConnection(connection);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Status EctdConnection.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete EctdConnection
        /// </summary>
        /// <param name="connectionKey">Connection Key</param>
        /// <returns>Deleted successfully or not</returns>
        public bool DeleteEctdConnection(Int32 connectionKey)
        {
            try
            {
                // Non-transactional, unlike DeleteEctdConnectionByPhysics, which goes through the
                // transactional connection access.
                return this.GetConnectionManagerBusiness().DeleteEctdConnection(connectionKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete EctdConnection.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete Ectd Connection By Physics
        /// </summary>
        /// <param name="connectionKey">Connection Key</param>
        /// <returns>Deleted successfully</returns>
        public bool DeleteEctdConnectionByPhysics(int connectionKey)
        {
            try
            {
                // Transactional connection access, the same cached object the two updating-by
                // methods below use.
                return this.GetConnectionManagerBusiness(true).DeleteEctdConnectionByPhysics(connectionKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete EctdConnection By Physics.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update CTD Connection Updating By
        /// </summary>
        /// <param name="connectionKey">Connection Key</param>
        /// <param name="machineName">Machine Name</param>
        /// <returns>Affected Row</returns>
        public int UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName)
        {
            try
            {
                // Sets machineName as the connection's updating marker and returns the affected
                // row count; markers held by a machine are reset through
                // ResetRepositoriesAndConnectionsUpdatingBy.
                return this.GetConnectionManagerBusiness(true).UpdateCTDConnectionUpdatingBy(connectionKey, machineName);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update CTDConnection Updating By.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get eCTD Connection Updating By
        /// </summary>
        /// <param name="connectionKey">Connection Key</param>
        /// <returns>Mark User</returns>
        public string GeteCTDConnectionUpdatingBy(int connectionKey)
        {
            try
            {
                // Reads the marker through the transactional access, matching the write above.
                return this.GetConnectionManagerBusiness(true).GeteCTDConnectionUpdatingBy(connectionKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get eCTD Connection Updating By.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get All EctdConnections.
        /// </summary>
        /// <param name="isIncludingDisableCon">isIncluding Disable Connection</param>
        /// <returns>Ectd Connections</returns>
        public List<EctdConnection> GetAllEctdConnections(bool isIncludingDisableCon)
        {
            try
            {
                // Calls the one-argument GetAllUnDeletedConnections overload, with no database
                // type filter, and copies the result into a new list.
                List<EctdConnection> list = new List<EctdConnection>(this.GetConnectionManagerBusiness().GetAllUnDeletedConnections(isIncludingDisableCon));
                return list;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get All EctdConnections.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Any exception, including a failure to resolve the business object, becomes false with no
        /// log entry, so a refused connection string and a broken container look the same to the
        /// caller.
        /// </summary>
        public bool TestDBConnection(string connectionString)
        {
            try
            {
                return this.GetConnectionManagerBusiness().TestDBConnection(connectionString);
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region [Admin] Configure Correspondence Settings (DMS, FDRD)
        /// <summary>
        /// Correspondence settings business, built per call with the config access and CurrentUser;
        /// the DMS, FDRD and Tortenex setting calls and the document lookups all go through it.
        /// </summary>
        private ICorrespondenceSettingsBusiness GetCorrespondenceSettingsBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<ICorrespondenceSettingsBusiness>(new List<object>() { this.GetConfigDBAccess(isTransaction), CurrentUser });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Correspondence Settings Business.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Submission gateway business, built the same way over the shared config access with
        /// CurrentUser.
        /// </summary>
        private IAdminSubmissionGatewayBusiness GetAdminSubmissionGatewayBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<IAdminSubmissionGatewayBusiness>(new List<object>() { this.GetConfigDBAccess(isTransaction), CurrentUser });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get submission gateway Business.", ex);
                throw ex;
            }
        }

        public List<CorrespondenceDMS> GetDMSConfigSetting()
        {
            // The list is created before the try, so a failure leaves it empty and the method
            // returns an empty list instead of throwing; the error is only logged.
            List<CorrespondenceDMS> retVal = new List<CorrespondenceDMS>();
            try
            {
                retVal.AddRange(GetCorrespondenceSettingsBusiness().GetDMSConfigSetting());
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get DMS Config Setting.", ex);
            }
            return retVal;
        }

        public List<CorrespondenceFDRD> GetFDRDConfigSetting()
        {
            List<CorrespondenceFDRD> retVal = new List<CorrespondenceFDRD>();
            try
            {
                // Same log-and-return-empty handling as GetDMSConfigSetting.
                retVal.AddRange(GetCorrespondenceSettingsBusiness().GetFDRDConfigSetting());
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get FDRD Config Setting.", ex);
            }

            return retVal;
        }

        public bool UpdateDMSConfigSetting(List<CorrespondenceDMS> list)
        {
            try
            {
                // Unlike the reads, the updates rethrow after logging, so the caller sees the
                // failure.
                return GetCorrespondenceSettingsBusiness().UpdateDMSConfigSetting(list);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update DMS Config Setting.", ex);
                throw ex;
            }
        }

        public bool UpdateFDRDConfigSetting(List<CorrespondenceFDRD> list)
        {
            try
            {
                return GetCorrespondenceSettingsBusiness().UpdateFDRDConfigSetting(list);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update FDRD Config Setting.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Document Type List from DMS Server
        /// </summary>
        public List<string> GetDocumentType(string docbase)
        {
            try
            {
                // Builds DMS credentials for CurrentUser from user mapping data before every
                // lookup; each of the three document lookups builds its own credential.
                DmsCredential dmsCredential = CreateDmsCredential(CurrentUser);
                return GetCorrespondenceSettingsBusiness().GetDocumentType(docbase, dmsCredential);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Document Type.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Document Subtype List from DMS Server
        /// </summary>
        public List<string> GetDocumentSubType(string docbase, string documentType)
        {
            try
            {
                DmsCredential dmsCredential = CreateDmsCredential(CurrentUser);
                // docbase and documentType together select which subtypes the DMS server lists.
                return GetCorrespondenceSettingsBusiness().GetDocumentSubType(docbase, documentType, dmsCredential);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Document Sub Type.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Document Unit List from DMS Server
        /// </summary>
        public List<string> GetDocumentUnit(string docbase, string documentType, string documentSubtype)
        {
            try
            {
                DmsCredential dmsCredential = CreateDmsCredential(CurrentUser);
                // Third level of the lookup chain: type and subtype together select the units.
                return GetCorrespondenceSettingsBusiness().GetDocumentUnit(docbase, documentType, documentSubtype, dmsCredential);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Document Unit.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Correspondence setttings
        /// </summary>
        /// <returns></returns>
        public List<CorrespondenceSetting> GetCorrespondenceSettings()
        {
            // DMS entries come first, then FDRD ones. Both helpers catch their own exceptions and
            // return empty lists, so if one source fails the result still holds the other's
            // settings.
            List<CorrespondenceSetting> retVal = new List<CorrespondenceSetting>();
            try
            {
                retVal.AddRange(GetDMSConfigSetting());
                retVal.AddRange(GetFDRDConfigSetting());
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get all correspondence setttings.", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Resolves a non-transactional user mapping data-access object and its business wrapper
        /// anew on each call, with no caching, then asks the business object for the given user's
        /// credential.
        /// </summary>
        private DmsCredential CreateDmsCredential(TrsVwrUser user)
        {
            IUserMappingControlDBAccess mappingControlDBAccess = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object>() { false });
            IUserMappingControlBusiness mappingControlBiz = DIContainerAccess.Instance.Resolve<IUserMappingControlBusiness>(new List<object>() { mappingControlDBAccess });
            return mappingControlBiz.CreateDmsCredential(user);
        }

        #endregion

        #region [Admin] Correspondence Management
        /// <summary>
        /// Get DMS Correspondence Settings
        /// </summary>
        /// <returns></returns>
        public List<CorrespondenceDMS> GetDMSCorrespondenceSettings()
        {
            // Same content as GetDMSConfigSetting, which already returns an empty list on failure.
            List<CorrespondenceDMS> retVal = new List<CorrespondenceDMS>();
            try
            {
                retVal.AddRange(GetDMSConfigSetting());
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get all correspondence setttings.", ex);
            }
            return retVal;
        }

        public DataTable GetCorrespondenceData(long dossierKey)
        {
            try
            {
                // The correspondence manager is resolved with CurrentUser and asked for the
                // instance belonging to dossierKey, and that instance produces the DataTable; a
                // failure at any of these steps is logged and rethrown.
                return DIContainerAccess.Instance.Resolve<ICorrespondenceManagerBusiness>(new List<object>() { CurrentUser }).GetCorrespondenceInstance(dossierKey).GetCorrespondenceData();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Correspondence Data.", ex);
                throw ex;
            }
        }
        #endregion

        #region Configure Subtype

        /// <summary>
        /// Subtype data-access pair, cached per mode like the others.
        /// </summary>
        private ISubTypeDBAccess _subTypeDBAccessWithoutTransaction = null;
        private ISubTypeDBAccess _subTypeDBAccessWithTransaction = null;
        private ISubTypeDBAccess GetSubTypeDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                if (_subTypeDBAccessWithTransaction == null)
                {
                    _subTypeDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<ISubTypeDBAccess>(new List<object>() { true });
                }
                return _subTypeDBAccessWithTransaction;
            }
            else
            {
                if (_subTypeDBAccessWithoutTransaction == null)
                {
                    _subTypeDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<ISubTypeDBAccess>(new List<object>() { false });
                }
                return _subTypeDBAccessWithoutTransaction;
            }
        }

        /// <summary>
        /// New subtype manager business per call. Each subtype method in this region calls it with
        /// no argument and so uses the non-transactional access.
        /// </summary>
        private ISubtypeManagerBusiness GetSubtypeManagerBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<ISubtypeManagerBusiness>(new List<object>() { this.GetSubTypeDBAccess(isTransaction) });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Subtype Manager Business.", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Get Subtype List ordered by DeleteIndicator ASC
        /// </summary>
        /// <returns>Subtype List</returns>
        public List<Subtype> GetSubtypes()
        {
            try
            {
                // ToList materialises the business result into a new list; the order is whatever
                // the business object returns.
                return this.GetSubtypeManagerBusiness().GetSubtypes().ToList();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Subtypes.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Update Subtype Active Indicator
        /// </summary>
        /// <param name="subtype">Subtype</param>
        /// <param name="deleteDossiersRelatedToSubType">Whether to delete dossier related to the subtype</param>
        /// <returns>Updated successfully</returns>
        public bool UpdateSubtype(Subtype subtype, bool deleteDossiersRelatedToSubType)
        {
            try
            {
                // The flag is forwarded; when true, the business object is asked to remove
                // dossiers tied to the subtype as part of the update.
                return this.GetSubtypeManagerBusiness().UpdateSubtype(subtype, deleteDossiersRelatedToSubType);

            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Subtype.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Exist NonEctd Dossiers Set Favorite
        /// </summary>
        /// <param name="subTypeKey">Subtype Key</param>
        /// <returns>True or False</returns>
        public bool ExistNonEctdDossiersSetFavorite(int subTypeKey)
        {
            try
            {
                // Returns the business object's answer on whether non-eCTD dossiers under this
                // subtype are marked as favourites.
                return this.GetSubtypeManagerBusiness().ExistNonEctdDossiersSetFavorite(subTypeKey);

            }
            catch (Exception ex)
            {
                _log.Error("Cannot check Exist NonEctd Dossiers Set Favorite.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete Subtype by sub Type Key.
        /// </summary>
        /// <param name="deleteTypeKey">Sub Type Key</param>
        /// <returns>Deleted successfully</returns>
        public bool DeleteSubtype(int deleteTypeKey)
        {
            try
            {
                // Deletes by key through the non-transactional subtype access.
                return this.GetSubtypeManagerBusiness().DeleteSubtype(deleteTypeKey);

            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete Subtype.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Insert Subtype
        /// </summary>
        /// <param name="subtype">Sub Type</param>
        /// <returns>Inserted successfully</returns>
        public bool InsertSubtype(Subtype subtype)
        {
            try
            {
                // Insert through the same non-transactional access as the other subtype calls.
                return this.GetSubtypeManagerBusiness().InsertSubtype(subtype);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Insert Subtype.", ex);
                throw ex;
            }
        }

        #endregion Configure Subtype

        #region [Admin] Configure Correspondence Settings (Tortenex)

        /// <summary>
        /// GetTortenexConfigSettings
        /// </summary>
        /// <returns></returns>
        public List<CorrespondenceTortenex> GetTortenexConfigSettings()
        {
            // Tortenex settings read with the same log-and-return-empty handling as the DMS and
            // FDRD reads.
            List<CorrespondenceTortenex> retVal = new List<CorrespondenceTortenex>();
            try
            {
                retVal.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexConfigSetting());
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Tortenex Config Setting.", ex);
            }
            return retVal;
        }

        /// <summary>
        /// GetTortenexTypes
        /// </summary>
        /// <returns></returns>
        public List<VaultType> GetTortenexTypes(string volume)
        {
            List<VaultType> retVal = new List<VaultType>();
            try
            {
                // Vault types for the volume; an empty list on any failure.
                retVal.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexTypes(volume));
            }
            catch (Exception ex)
            {
                _log.Error("Cannot GetTortenexTypes.", ex);
            }
            return retVal;
        }

        /// <summary>
        /// GetTortenexSubTypes
        /// </summary>
        /// <returns></returns>
        public List<VaultSubType> GetTortenexSubTypes(string volume, string url)
        {
            List<VaultSubType> retVal = new List<VaultSubType>();
            try
            {
                // Subtypes depend on both volume and url; an empty list on any failure.
                retVal.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexSubTypes(volume, url));
            }
            catch (Exception ex)
            {
                _log.Error("Cannot GetTortenexSubTypes.", ex);
            }
            return retVal;
        }

        /// <summary>
        /// GetTortenexClassifications
        /// </summary>
        /// <returns></returns>
        public List<VaultClassification> GetTortenexClassifications(string volume, string url)
        {
            List<VaultClassification> retVal = new List<VaultClassification>();
            try
            {
                // Classifications depend on both volume and url; an empty list on any failure.
                retVal.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexClassifications(volume, url));
            }
            catch (Exception ex)
            {
                _log.Error("Cannot GetTortenexClassifications.", ex);
            }
            return retVal;
        }

        public bool UpdateTortenexConfigSetting(List<CorrespondenceTortenex> list)
        {
            try
            {
                // Returns false on failure instead of rethrowing, unlike the DMS and FDRD updates,
                // so false means either the business object reported no update or an exception was
                // logged. The log text names GetTortenexClassifications.
                return GetCorrespondenceSettingsBusiness().UpdateTortenexConfigSetting(list);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot GetTortenexClassifications.", ex);
                return false;
            }
        }

        #endregion

        #region Handle Exception UpdatingBy & MarkedBy Certain Machine User

        /// <summary>
        /// Reset UpdatingBy of Repositories and Connections 
        /// </summary>
        /// <param name="machineName">Machine Name</param>
        public void ResetRepositoriesAndConnectionsUpdatingBy(string machineName)
        {
            try
            {
                // Goes through the repository business object on the non-transactional access, yet
                // resets both the repository and the connection updating markers for machineName
                // in one call.
                this.GetRepositorySettingsBusiness().ResetRepositoriesAndConnectionsUpdatingBy(machineName);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Reset Repositories and Connections Updating By.", ex);
                throw ex;
            }
        }

        #endregion

        #region SDC - [Admin] Configure Submission Gateway Connection (Webtop/ESG)

        public bool SaveAdminSubmissionGateway(AdminSubmissionGatewayModel model)
        {
            try
            {
                // The business method is spelled SaveAdminSubmissionGateWay; the result is
                // returned unchanged.
                return GetAdminSubmissionGatewayBusiness().SaveAdminSubmissionGateWay(model);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Save Submission Gateway config in function SaveAdminSubmissionGateway.", ex);
                throw ex;
            }
        }

        public AdminSubmissionGatewayModel GetAdminSubmissionGatewayConfig()
        {
            try
            {
                // Reads the whole gateway configuration model from the business object.
                return GetAdminSubmissionGatewayBusiness().GetAdminSubmissionGatewayConfig();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Submission Gateway config in function GetAdminSubmissionGatewayConfig.", ex);
                throw ex;
            }
        }
        public List<FdaEsgCenterModel> GetFdaEsgCentersConfig()
        {
            try
            {
                // Returns the list of ESG centre settings; failures are logged and rethrown, not
                // turned into an empty list.
                return GetAdminSubmissionGatewayBusiness().GetFdaEsgCentersConfig();
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Fda Esg Centers config in function GetFdaEsgCentersConfig.", ex);
                throw ex;
            }
        }

        public bool SaveFdaEsgCentersConfig(FdaEsgCenterModel fdaEsgCenter)
        {
            try
            {
                // Saves one centre's settings through SaveFdaEsgCenter.
                return GetAdminSubmissionGatewayBusiness().SaveFdaEsgCenter(fdaEsgCenter);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Save Fda Esg Centers config in function SaveFdaEsgCentersConfig.", ex);
                throw ex;
            }
        }


        public bool RemoveFdaEsgCenter(string center)
        {
            try
            {
                // center is a plain string key passed through unchanged.
                return GetAdminSubmissionGatewayBusiness().RemoveFdaEsgCenter(center);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Remove Fda Esg Center in function RemoveFdaEsgCenter.", ex);
                throw ex;
            }
        }

        public FdaEsgCenterModel GetESGConfigByCenter(string center)
        {
            try
            {
                // Looks up one centre's settings by the same string key that RemoveFdaEsgCenter
                // takes.
                return GetAdminSubmissionGatewayBusiness().GetESGConfigByCenter(center);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get ESG Config By Center in function GetESGConfigByCenter.", ex);
                throw ex;
            }
        }
        #endregion
    }
}
