/*
 * Signs a user into a named product and prepares the session. The user is checked against the
 * injected license and set as the current user on the service helper, the audit trail and the
 * thread principal. Old folders under the config directory are cleared and a fresh session folder
 * path is assigned. For products other than Vlm, the static VcmInfo is filled with credentials and
 * Security-product privileges. Wrong passwords are counted per user name in a static table shared
 * by all instances, and enough consecutive failures deactivate the account. The remaining methods
 * read and validate the chosen database service against the configured list.
 */
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Enums;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using Unity;
using log4net;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class LoginLogic
    {
        #region "Variables"
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Failure counts keyed by user name, shared across all LoginLogic instances. An entry is
        /// removed only by a successful login of that user.
        /// </summary>
        static Hashtable tryPassword = new Hashtable();
        private const string DbApplicationServiceConfigKey = "DBApplicationService Endpoints";
        /// <summary>
        /// Formatted with the product name; the value under this key records the last service used.
        /// </summary>
        private const string REGLASTCONNECTIONKEY = @"Software\Sample Vendor\{0}\LastConnection";
        #endregion

        #region "Properties"
        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }

        [Dependency]
        public Lazy<IProducts> ProductService { get; set; }

        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<Config> CreateConfig { get; set; }

        [Dependency("ISM")]
        public Func<ICSCLicense> GetGARVANEXLicense { get; set; }
        #endregion

        #region "Methods"
        public string[] LoadDbService()
        {
            // The setting holds service names separated by semicolons.
            string dbAppService = ConfigurationManager.AppSettings[DbApplicationServiceConfigKey];

            // Null means no services are configured, and callers must check for it.
            if (string.IsNullOrEmpty(dbAppService))
                return null;

            // Empty entries are kept: "a;b;" yields three entries, the last one empty.
            string[] result = dbAppService.Split(';').ToArray();

            return result;
        }

        /// <summary>
        /// Logon on system (maybe by windows is package)
        /// </summary>
        /// <param name="productName">Product to logon</param>
        /// <param name="userName">UserName</param>
        /// <param name="password">Password</param>
        /// <returns></returns>
        public LoginResult Login(string productName, string userName, string password, string service)
        {
            IUser user = null;
            IServiceHelper serviceHelper = GetServiceHelper();

            // A WrongPasswordException from anywhere in this block goes to the failure-counting
            // catch, and any other exception returns Fail.
            try
            {
                // Parsed before the logon. A stored value other than "true" or "false" throws
                // FormatException, which the general catch turns into Fail.
                var keepConnection = Convert.ToBoolean(serviceHelper.PropertyService.GetProperty("DBAccess.KeepConnection", "false"));
                TrsUser trsUser = CreateTrsUser();

                user = trsUser.LogOn(userName, new DesEncode(password, false, userName));

                if (user != null)
                {
                    serviceHelper.AuditTrailService.User = user;
                    // The principal carries the user name and no roles.
                    Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user.Name), null);

                    IProducts product= null;
                    // find and initial product
                    if (user != null)
                    {
                        product = ProductService.Value.GetProductByName(productName);

                        var garvanexLicense = GetGARVANEXLicense();
                        // A user the license rejects is turned into an exception, so the general
                        // catch returns Fail.
                        if (!garvanexLicense.IsActiveUser(product.ID, user.ID,true))
                        {
                            throw new Exception(string.Format("The user '{0}' is not allowed to login.", user.Name));
                        }                        

                        // Set only after the license check, so a rejected user never becomes the
                        // login service's user.
                        serviceHelper.LoginService.User = user;

                        user.ProductId = product.ID;

                        // Privileges are loaded for the product being signed in to.
                        user.RefreshPrivileges(user.ProductId);
                    }

                    // clean all old folder
                    string[] deletedFolder = Directory.GetDirectories(serviceHelper.PropertyService.ConfigDirectory);
                    // Every subdirectory of the config directory is deleted recursively. A folder
                    // that cannot be deleted is logged and skipped so the login continues.
                    foreach (string item in deletedFolder)
                    {
                        try
                        {
                            Directory.Delete(item, true);
                        }
                        catch (Exception err)
                        {
                            Log.Error(err);
                        }
                    }

                    // Generate random folder
                    string sessionFolderName = string.Format("S-{0}-{1}", user.Name, Guid.NewGuid().ToString());
                    // Only the path is assigned here. The GUID makes the name unique per login, in
                    // the form "S-name-guid".
                    serviceHelper.LoginService.SessionFolder = Win.IO.Path.Combine(serviceHelper.PropertyService.ConfigDirectory, sessionFolderName);
                    serviceHelper.LoginService.Service = service;
                    // Uses the looked-up product's ProductName, not the productName argument.
                    RegisterLastConnection(service, product.ProductName);
                    //Audit trail 

                    serviceHelper.AuditTrailService.AuditAsync(new AuditTrail.Base.TrsHistory(user.ID, (long)AuditTrailClass.System, "AuditTrail.User.LoggedOn.2", new[] { user.Name, productName }));
                }

                serviceHelper.LoginService.LogOnDate = user.GetCurrentDBTime();

                serviceHelper.LoginService.UpdateTitle();

                // The check compares product names, so only a login to the product named by
                // TrsProducts.Vlm skips the VcmInfo setup.
                var productVLM = System.Enum.GetName(typeof(TrsProducts), TrsProducts.Vlm);

                // login to vlm                
                if (productName != productVLM)
                {
                    // VcmInfo is accessed through its type, so each login overwrites these values
                    // for the whole process.
                    VcmInfo.ServiceName = service;
                    VcmInfo.LoginID = user.Name;
                    VcmInfo.EncodedPW = new DesEncode(password, false, user.Name);
                    VcmInfo.KeepConnection = keepConnection;

                    var authProduct = ProductService.Value.GetProductByName(System.Enum.GetName(typeof(TrsProducts), TrsProducts.Security));//"Security"
                    // The user is reloaded and its privileges are combined for the Security
                    // product, not for the product being logged in to.
                    var authUser = trsUser.GetUser(VcmInfo.LoginID, false);
                    ((TrsUser)authUser).RefreshPrivileges(authProduct.ID);
                    VcmInfo.UserPrivilege = 
                        ((TrsUser)authUser).GetCombinedPrivileges("DEFAULT", "", authProduct.ID);
                }
            }
            catch (WrongPasswordException err)
            {
                // The limit is read on each failure, and a limit of 0 turns deactivation off.
                var config = CreateConfig().GetConfig("Password Settings", "Consecutive Failure");

                var consecutiveFailure = config.GetInt32(0);

                // The first failure stores 1 without checking the limit. With a limit of 3, the
                // second failure stores 2, and the third stores 3 and deactivates the account.
                if (!tryPassword.Contains(err.User.Name))
                    tryPassword.Add(err.User.Name, 1);
                else
                {
                    int tryCount = Convert.ToInt32(tryPassword[err.User.Name]) + 1;
                    tryPassword[err.User.Name] = tryCount;

                    if (consecutiveFailure != 0 && tryCount >= consecutiveFailure)
                    {
                        // The deactivation is audited and saved with UpdateDb before
                        // AccountDeactive is returned. The count stays in the table.
                        err.User.IsActivated = false;

                        serviceHelper.AuditTrailService.Audit(new AuditTrail.Base.TrsHistory(err.User.ID, (long)AuditTrailClass.System, "AuditTrail.User.Deactivated", new[] { err.User.Name, "is deactivated due to consecutive login failure in '" + productName + "'" }));
                        err.User.UpdateDb();

                        return LoginResult.AccountDeactive;
                    }
                }

                // The failed user becomes the audit trail user, so the failure entry is attributed
                // to it.
                serviceHelper.AuditTrailService.User = err.User;
                serviceHelper.AuditTrailService.Audit(new AuditTrail.Base.TrsHistory(err.User.ID, (long)AuditTrailClass.System, "AuditTrail.User.FailedToLogOn.2", new[] { err.User.Name, productName }));
                return LoginResult.Fail;
            }
            catch (Exception err)
            {
                // Any other failure, including a license rejection, is logged only at debug level.
                Log.Debug(err);
                return LoginResult.Fail;
            }
            finally
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("End Login");
                }
            }
            // login success, reset the try password count of this user to zero
            tryPassword.Remove(user.Name);
            // save user setting 
            serviceHelper.PropertyService.SetProperty(CommonUserSetting.UserLogin.ToString(), userName);

            return LoginResult.Success;
        }

        private void RegisterLastConnection(string service, string product)
        {
            if (GetServiceHelper().LoginService != null || GetServiceHelper().LoginService.User != null)
            {
                try
                {
                    // Creates or opens the key under the current user's hive. Permission and other
                    // failures are logged and do not stop the login.
                    RegistryKey adminKey = Registry.CurrentUser.CreateSubKey(string.Format(REGLASTCONNECTIONKEY, product));
                    adminKey.SetValue("Name", service);
                }
                catch (System.Security.SecurityException err)
                {
                    Log.ErrorFormat("Registry permission for User failed: {0}", err.Message);
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
            }
        }

        /// <summary>
        /// Update Db Service Selection
        /// </summary>
        /// <param name="dbService"></param>
        /// <returns></returns>
        public void UpdateDbServiceSelection(string dbService)
        {
            GetServiceHelper().PropertyService.SetProperty(CommonUserSetting.DatabaseService.ToString(), dbService);
        }

        /// <summary>
        /// Get selected of db service
        /// </summary>
        /// <returns></returns>
        public string GetServiceSelection()
        {
            return GetServiceHelper().PropertyService.GetProperty(CommonUserSetting.DatabaseService.ToString(), string.Empty);
        }

        public void ProccessInvalidConfig()
        {
            string[] services = LoadDbService();

            if (services == null)
                return;

            string savedService = GetServiceSelection();

            // Falls back to the first configured service when nothing is saved or the saved name
            // is no longer listed. For example, a list "a;b" with "c" saved stores "a".
            if (string.IsNullOrEmpty(savedService) || !services.Contains(savedService))
                UpdateDbServiceSelection(services[0]);
        }
        #endregion
    }
}
