/*
 * Signs users in and manages their passwords: it checks a credential against the stored encrypted
 * password or a domain provider, enforces expiry and lockout rules, runs the forgot-password and
 * reset-link flows, and validates new passwords against the configured policy. Collaborators
 * arrive as factories, through the constructor or Unity property injection, and each method
 * resolves them when it runs. Per-user and per-IP state lives in the "User Logon" registry: the
 * consecutive failure count and the current reset-token id. Click counters live in cache managers
 * named after the client IP. A reset link works only in this order: ForgotPassword issues a JWT
 * and IssueToken stores its Jti; GetUserInfo and ResetPassword accept the token only while that
 * stored Jti matches; ResetPassword then deletes the stored value, so the link is single-use.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Authentication.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using Microsoft.Extensions.Configuration;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;
using Unity;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Common.Configuration.AppSetting;

namespace VELTATIA.TRS.API.Core.Services
{
    public partial class UserAuthentication : IDisposable
    {
        /// <summary>
        /// Instance settings object, read only by NotificationEmailGroup through its string
        /// indexer; every other setting in this class is read through static members of AppSetting.
        /// </summary>
        private readonly AppSetting _appSetting;

        // Registry keys
        private const string UserLogonFactoryKey = "User Logon";
        /// <summary>
        /// Value name, under a user-name or IP-address subkey of the "User Logon" registry, that
        /// holds the consecutive failure count. LoginFailedAuditAsync increments it;
        /// LoginAuditAsync and ResetNumberOfLogonFailed set it back to 0.
        /// </summary>
        private const string LogonFailedKey = "LogonFailed";
        /// <summary>
        /// Not read by any method here; the forgot-password flow keeps its state in cache managers
        /// instead.
        /// </summary>
        private const string ForgotPasswordKey = "ForgotPassword";
        /// <summary>
        /// Read under PasswordSettingsKey as the failure threshold, with a default of 0. Both
        /// failure audits check maxFailedLogOn != 0, so a threshold of 0 turns user and IP lockout
        /// off.
        /// </summary>
        private const string ConsecutiveFailureKey = "Consecutive Failure";
        private const string PasswordSettingsKey = "Password Settings";
        /// <summary>
        /// Number of days a password stays valid. ValidateUserLogon skips every expiry check when
        /// this reads as 0 or less.
        /// </summary>
        private const string PasswordExpirationKey = "Password Expiration";
        /// <summary>
        /// Number of days before expiry during which ValidateUserLogon recommends a change. It
        /// defaults to 7 when the node is missing.
        /// </summary>
        private const string PasswordExpirationWarningKey = "Password Expiry Warning";
        private const string UserSettingsKey = "User Settings";
        /// <summary>
        /// Read under UserSettingsKey by GetUserSettings. The maximum password length is not read
        /// here but comes from _configBusiness.
        /// </summary>
        private const string UserMaxLength = "Maximum User Name";
        /// <summary>
        /// Read under PasswordSettingsKey by ValidateConfigPassword, with a default of 30 when the
        /// value is absent.
        /// </summary>
        private const string PasswordMaxLength = "Maximum Password";
        // Account Lockout Based on IP Address
        private const string IPAddressKey = "IP Address";
        private const string Format = "dd-MMM-yyyy HH:mm";
        /// <summary>
        /// Most lookup failures in Authorize use this one message, so the caller cannot tell an
        /// unknown name from a rejected domain or user type.
        /// </summary>
        private const string DefaultInvalidUserOrPasswordMessage = "Username or password is not correct!";
        /// <summary>
        /// Name of the user record whose name and key stand as the actor in audit entries about IP
        /// addresses, where no real user is known.
        /// </summary>
        private const string UnKnowUserName = "UnknownUser";
        /// <summary>
        /// Group used when no notification group is configured. SendNotificationToAdmin also
        /// searches it for a member with an email address.
        /// </summary>
        private const string AdministratorsGroup = "ADMINISTRATORS";

        /// <summary>
        /// Logger named after the declaring type; every failure path logs through it before it
        /// throws or returns.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maximum user-name length that GetUserSettings returns when the "User Settings" node has
        /// no value.
        /// </summary>
        private const int _defaultUsernameLength = 100;
        /// <summary>
        /// IsCommonPassword resolves this relative name against the application base directory.
        /// </summary>
        private const string COMMON_PASSWORD_FILE = "common_passwords.csv";
        /// <summary>
        /// Cache key format for SSO profiles. User "jdoe" maps to "SSO_Profile_jdoe", and the full
        /// name, domain prefix included, goes into the key.
        /// </summary>
        private const string profileString = "SSO_Profile_{0}";

        /// <summary>
        /// Both SMTP values are read once, when the type is initialised, so changes to app settings
        /// need a restart. SendEmail returns false when the server value is null.
        /// </summary>
        private static readonly string SmtpSender = System.Configuration.ConfigurationManager.AppSettings["SMTPSender"];
        private static readonly string SmtpServer = System.Configuration.ConfigurationManager.AppSettings["SMTPServer"];

        /// <summary>
        /// Supplies the maximum password length for GetUserSettings.
        /// </summary>
        private ConfigBusiness _configBusiness;

        /// <summary>
        /// Create a function for core system can set TRS User with authenitcation
        /// </summary>
        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        /// <summary>
        /// Property-injected factory used only by the DomainAccount branch of Authorize, which
        /// looks up domain information by name.
        /// </summary>
        [Dependency]
        public Func<IUserDomainService> GetUserDomainService { get; set; }

        /// <summary>
        /// Resolves an authentication provider from the domain's Protocol string and the domain
        /// model. Authorize disposes the provider after one Authorize call and treats a null result
        /// as a configuration error.
        /// </summary>
        [Dependency]
        protected Func<string, UserDomainModel, IAuthentication> GetAuthenticateProvider { get; set; }

        /// <summary>
        /// Supplies SSO profiles by id for GetSsoProfileByUser.
        /// </summary>
        [Dependency]
        public Func<SsoProfileService> GetSsoProfileService { get; set; }

        /// <summary>
        /// Looks up user groups by name for SendNotificationToAdmin.
        /// </summary>
        [Dependency]
        public Func<UserGroup> GetUserGroupService { get; set; }
        /// <summary>
        /// Supplies named cache managers. Each is addressed by a session name and a manager name;
        /// the forgot-password and reset-link ones embed the client IP, so their counters are kept
        /// per IP.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Algorithm used to store passwords. Every read re-parses
        /// AppSetting.CryptographyDBAlgorithm by enum name and falls back to DESCrypto when the
        /// text does not name a member. Authorize, ChangePassword, ResetPassword and the mapping
        /// migration all encrypt with this value.
        /// </summary>
        public VELTATIA.TRS.Common.Security.Interface.CryptographyAlgorithm EncryptionConfiguration
        {
            get
            {
                CryptographyAlgorithm result;
                return Enum.TryParse(AppSetting.CryptographyDBAlgorithm, out result) ? result : CryptographyAlgorithm.DESCrypto;
            }
        }

        /// <summary>
        /// Each call yields a fresh repository; most callers wrap it in a using block so it is
        /// disposed after one lookup or update.
        /// </summary>
        protected Func<VELTATIA.TRS.WCF.DB.Repository.Interface.IDBUserGroupRepository> GetUserRepository { get; private set; }

        protected IServiceHelper ServiceHelper { get; private set; }

        /// <summary>
        /// Returns the configuration tree. GetConfig(section, name) yields a node that is read
        /// through GetInt32(default) or StringValue, or written by setting Name, ValueName and
        /// StringValue and then calling Save.
        /// </summary>
        protected Func<IConfig> GetConfig { get; private set; }

        /// <summary>
        /// CreateRegistry(UserLogonFactoryKey) opens the store whose Users subkeys are named by
        /// user name or IP address. Changes persist only after Save.
        /// </summary>
        protected Func<RegistryFactory> GetRegistryFactory { get; private set; }

        /// <summary>
        /// Gives the currently signed-in user, used by ChangePassword, SignOut and the product
        /// audit methods.
        /// </summary>
        protected Func<ApiLoginService> GetApiLoginService { get; private set; }

        /// <summary>
        /// Each read calls the factory, so every access yields a new user object.
        /// </summary>
        private TrsUser velvoVoUser { get { return CreateTrsUser(); } }

        public string AuthType { get; set; }
        #region Password reset UserAccessToken.
        public Func<IConfiguration> GetConfiguration { get; set; }
        private IConfiguration _configuration;

        //End Password reset UserAccessToken.
        protected IConfiguration Configuration
        {
            // Lazy: the first read invokes GetConfiguration and keeps the result until Dispose
            // clears it. If the factory is null this returns null, so callers that index it need
            // the factory set first.
            get
            {
                if (_configuration == null && GetConfiguration != null)
                {
                    _configuration = GetConfiguration();
                }
                return _configuration;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Factory for the service that SendNotificationToAdmin hands its finished notification to.
        /// </summary>
        protected Func<NotificationMessageBusiness> _notificationMessageService { get; private set; }

        /// <summary>
        /// Only stores the factories and services; nothing is resolved until a method runs. Members
        /// marked [Dependency] are filled by Unity after construction.
        /// </summary>
        public UserAuthentication(Func<VELTATIA.TRS.WCF.DB.Repository.Interface.IDBUserGroupRepository> userRepo,
            Func<IConfig> dbConfig, Func<RegistryFactory> registryFactory, Func<ApiLoginService> apiLoginService,
            IServiceHelper serviceHelper,
            Func<IConfiguration> configuration, AppSetting appSetting
            , Func<NotificationMessageBusiness> notificationMessageService
            , IHttpContextAccessor httpContextAccessor
            , ConfigBusiness configBusiness
        )
        {
            GetUserRepository = userRepo;
            GetConfig = dbConfig;
            GetRegistryFactory = registryFactory;
            GetApiLoginService = apiLoginService;
            ServiceHelper = serviceHelper;
            GetConfiguration = configuration;
            _appSetting = appSetting;
            _notificationMessageService = notificationMessageService;
            _httpContextAccessor = httpContextAccessor;
            _configBusiness = configBusiness;
        }
        #endregion

        #region ISSO specific function for authentication process

        /// <summary>
        /// Verifies a credential and returns the matching user record, or throws.
        /// LogonFailedException covers lookup, deactivation and user-type failures;
        /// InvalidUserOrPasswordException covers a wrong password or a failed domain check. Callers
        /// then run ValidateUserLogon and one of the audit methods.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Domain.VelvovoUsergroup Authorize(ISecureCredential credential, MTAuthenticationType mTAuthenticationType = MTAuthenticationType.TRSUser)
        {
            //split Username & Domain
            int domainSeparatorIndex = credential.UserName.IndexOf("\\");
            // A name like "CORP\jdoe" splits into username "jdoe" and domain "CORP". The domain is
            // also written back to credential.Domain, where the domain branch reads it.
            string username = credential.UserName;
            string domain = null;
            if (domainSeparatorIndex != -1)
            {
                username = credential.UserName.Substring(domainSeparatorIndex + 1);
                domain = credential.UserName.Substring(0, domainSeparatorIndex);
                credential.Domain = domain;
            }
            //end split Username & Domain
            VelvovoUsergroup user = null;
            using (var repo = GetUserRepository())
            {
                // Single-tenant mode looks the user up by the bare name. The multi-tenant branches
                // below look up by email, and only they restrict the user type.
                if (!AppSetting.MultiTenancyMode)
                {
                    user = repo.FindUserByName(username);
                }
                else
                {

                    if (mTAuthenticationType == MTAuthenticationType.TRSUser)
                    {
                        // The whole input must parse as an email address; MailAddress throws
                        // FormatException otherwise. For input "jdoe@tenant", _userName is "jdoe"
                        // and userDomain is "tenant".
                        MailAddress email = new MailAddress(credential.UserName);
                        string userDomain = email.Host;
                        string _userName = email.User;
                        string supportPrefixDomain = AppSetting.SupportPrefixDomain;
                        string supportUserName = AppSetting.SupportUserName;
                        string supportDomainFormat = $"{supportPrefixDomain}.";
                        //check format of support's account.
                        if (!string.IsNullOrEmpty(supportPrefixDomain) && _userName.Equals(supportUserName, StringComparison.OrdinalIgnoreCase))
                        {
                            if (userDomain.StartsWith(supportDomainFormat, StringComparison.OrdinalIgnoreCase))
                            {
                                userDomain = userDomain.Substring(supportDomainFormat.Length);
                            }
                            else
                            {
                                Log.Error("Wrong support username domain " + credential.UserName);
                                throw new LogonFailedException(DefaultInvalidUserOrPasswordMessage);
                            }
                        }

                        // Only a host equal to MultiTenancyDomain, ignoring case, finds a user.
                        // Any other host leaves user null, and the null check below rejects it
                        // with the generic message.
                        if (!string.IsNullOrEmpty(userDomain) && userDomain.Equals(AppSetting.MultiTenancyDomain, StringComparison.OrdinalIgnoreCase))
                        {
                            user = repo.FindUserByName(_userName);
                        }
                    }
                    else if (mTAuthenticationType == MTAuthenticationType.SSO)
                    {
                        try
                        {
                            // SSO logins look up by email, using the name after any domain prefix.
                            // Any repository exception, such as no match or more than one match,
                            // becomes the generic logon failure.
                            user = repo.FindUserByEmail(username);
                        }
                        catch (Exception findEx)
                        {
                            Log.Error("User is not found or duplicated email! " + credential.UserName, findEx);
                            throw new LogonFailedException(DefaultInvalidUserOrPasswordMessage);
                        }

                    }
                    //check UserCategory
                    //Only allow Logon with Internal Authentication
                    if (user != null)
                    {
                        // In multi-tenant mode only internal accounts may log on here; any other
                        // category is rejected with the generic message.
                        if (user.UserCategory != (int)UserType.InternalAccount)
                        {
                            Log.Error(
                                $"User type = {user.UserCategory.GetValueOrDefault()} is not support. Username: {user.UserName}");
                            throw new LogonFailedException(
                                DefaultInvalidUserOrPasswordMessage);
                        }
                    }
                }
            }

            // Reached when a lookup found nothing, including a multi-tenant host that did not
            // match.
            if (user == null)
            {
                // could not get logon name; logon failed
                Log.Error("User is not found! " + credential.UserName);
                throw new LogonFailedException(DefaultInvalidUserOrPasswordMessage);
            }

            //Check user was disabled or not
            var dmsStatus = (user.Status & 0x0100);
            // Bit 0x0100 of Status marks a deactivated user. For Status 0x0101 the mask gives
            // 0x0100 > 0, so the user is rejected. A null Status gives null and passes.
            if (dmsStatus != null && dmsStatus > 0)
            {
                Log.Error("User has been deactivated! " + credential.UserName);
                throw new LogonFailedException("Cannot Login. The user " + credential.UserName + " has been deactivated");
            }

            // A null category becomes 0 through GetValueOrDefault. Any category without a case,
            // SSO accounts among them, ends in the default branch.
            switch ((UserType)user.UserCategory.GetValueOrDefault())
            {
                case UserType.InternalAccount:
                    // The stored value is a comma-separated list whose first entry is the current
                    // password. Only that entry is decrypted and, during migration, replaced.
                    string[] cryptoValues = user.EncryptedPassword.Split(',');
                    var oldPassword = cryptoValues[0];
                    CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();
                    // The client sends the password encoded with OriginalHashCrypto and keyed by
                    // the name as typed. This yields the plain password that is compared below.
                    var passwordDecode =
                        cryptographyProvider.ExecuteCreation(
                            CryptographyAlgorithm.OriginalHashCrypto, credential.Password.Value, true, credential.UserName).DecryptValue;
                    // An empty result means the stored password was not written with the
                    // configured algorithm, which starts the migration loop.
                    var encodedPassword =
                        cryptographyProvider.ExecuteCreation(EncryptionConfiguration, oldPassword, true, user.UserName).DecryptValue;
                    if (string.IsNullOrEmpty(encodedPassword))
                    {
                        // Tries every other algorithm. The first one that decrypts to the typed
                        // password has its plain value re-encrypted with the configured algorithm
                        // and saved, so the next logon takes the direct path.
                        var allEncryptionType = Enum.GetValues(typeof(CryptographyAlgorithm))
                            .Cast<CryptographyAlgorithm>().Where(crypto => crypto != EncryptionConfiguration).ToList();

                        foreach (CryptographyAlgorithm algorithm in allEncryptionType)
                        {
                            encodedPassword = cryptographyProvider
                                .ExecuteCreation(algorithm, oldPassword, true, user.UserName).DecryptValue;
                            if (!string.IsNullOrEmpty(encodedPassword) && encodedPassword == passwordDecode)
                            {
                                // Passing false makes ExecuteCreation encrypt; EncryptValue then
                                // holds the new stored form.
                                var data = cryptographyProvider.ExecuteCreation(EncryptionConfiguration, encodedPassword, false,
                                    user.UserName);
                                //update DB
                                cryptoValues[0] = data.EncryptValue;
                                // Rejoining keeps the older entries after the first comma
                                // untouched. For "A,B,C", only "A" is replaced.
                                user.EncryptedPassword = string.Join(",", cryptoValues.ToArray());
                                using (var repo = GetUserRepository())
                                {
                                    repo.Update(user);
                                }
                                break;
                            }
                        }
                    }
                    // Fails when nothing decrypted or the decrypted value differs from the typed
                    // one. After the loop, encodedPassword holds the last algorithm's attempt.
                    if (string.IsNullOrEmpty(encodedPassword) || encodedPassword != passwordDecode)
                    {
                        Log.Error("Username or Password is not correct: " + credential.UserName);
                        throw new InvalidUserOrPasswordException(user);
                    }

                    break;
                case UserType.DomainAccount:
                    // domainTemp remembers whether the caller gave a domain; only when none was
                    // given may the configured default domain be tried.
                    string domainTemp = credential.Domain;
                    if (string.IsNullOrEmpty(credential.Domain))
                    {
                        credential.Domain = user.Domain; //only single domain for now on authentication.
                    }
                    // The domain comes from the credential or, failing that, from the user record.
                    var userDomain = GetUserDomainService().GetDomainInformation(credential.Domain);
                    if (userDomain == null && string.IsNullOrEmpty(domainTemp))
                    {
                        // A missing DefaultDomain setting becomes an empty string before the
                        // lookup.
                        var domainSetting = Configuration["DefaultDomain"] ?? "";
                        userDomain = GetUserDomainService().GetDomainInformation(domainSetting);
                    }

                    // A domain without a Protocol cannot select a provider, so it is treated as a
                    // wrong password rather than a configuration error.
                    if (userDomain == null || string.IsNullOrEmpty(userDomain.Protocol))
                    {
                        Log.Error("Username or Password is not correct - Domain not found: " + credential.UserName);
                        throw new InvalidUserOrPasswordException(user);
                    }

                    using (var authProvider = GetAuthenticateProvider(userDomain?.Protocol, userDomain))
                    {
                        if (authProvider == null)
                        {
                            throw (new Exception("Cannot resolve authentication provider!"));
                        }

                        // The provider decides on the password; a false result maps to the same
                        // exception as a wrong internal password.
                        if (!authProvider.Authorize(credential))
                        {
                            throw new InvalidUserOrPasswordException(user);
                        }
                    }
                    break;
                // Logged as fatal, because a user record exists but its category cannot be
                // authenticated here.
                default:
                    Log.Fatal($"Unsupported User's category {(UserType)user.UserCategory.GetValueOrDefault()}");
                    throw (new LogonFailedException("Unsupported User!"));
            }
            // After any successful logon, each user mapping's stored password is migrated to the
            // configured algorithm in its own task, keyed by the user name. Authorize does not
            // wait for these tasks before it returns.
            if (user != null)
            {
                var userInfo = CreateTrsUser();
                userInfo.DataModel = user;
                var users = userInfo.VelvovoUserMapping;
                var tasks = new List<Task>();
                foreach (IUserMapping userMapping in users)
                {
                    tasks.Add(Task.Run(() => { UpdateUserMappingEncryptedPassword(user.UserName, userMapping); }));
                }
                Task.WhenAll(tasks.ToArray());
            }
            return user;
        }

        /// <summary>
        /// Loads the profile named by the user's SsoProfile id and fills in login details.
        /// LoginHint is FederatedUser when that is set and the email otherwise.
        /// </summary>
        public SsoProfileModel GetSsoProfileByUser(VelvovoUsergroup user)
        {
            var profile = GetSsoProfileService().GetById(user?.SsoProfile);
            profile.LoginHint = string.IsNullOrWhiteSpace(user.FederatedUser) ? user.Email : user.FederatedUser;
            profile.TrsUserName = user?.UserName;
            return profile;
        }

        public SsoProfileModel GetSsoProfileByUser(string userName)
        {
            // Uses the cache manager named after this class with an empty session name. VerifyInfo
            // uses the same manager.
            var cacheManager = GetCacheFactory().GetCacheManager(string.Empty, typeof(UserAuthentication).FullName);
            var result = cacheManager.GetData(string.Format(profileString, userName));
            if (result != null)
            {
                // A cached placeholder object is not an SsoProfileModel, so this returns null and
                // a user without a profile needs no further lookup.
                return result as SsoProfileModel;
            }
            SsoProfileModel profile = null;
            // The lookup uses the name without its domain prefix, while the cache key keeps the
            // full name passed in.
            int domainSeparatorIndex = userName.IndexOf("\\");
            string username = userName;
            if (domainSeparatorIndex != -1)
            {
                username = userName.Substring(domainSeparatorIndex + 1);
            }
            //end split Username & Domain
            VelvovoUsergroup user = null;
            using (var repo = GetUserRepository())
            {
                user = repo.FindSsoUserByName(username);
            }
            if (user != null)
            {
                // Only SSO accounts get a profile; every other category is cached as having none.
                if (user.UserCategory == (int)UserType.SsoAccount)
                {
                    profile = GetSsoProfileByUser(user);
                }
            }
            // Stores a plain object when no profile was found, so repeat calls for that name
            // return null without a repository query.
            cacheManager.AddOrUpdate(string.Format(profileString, userName), profile == null ? new object() : profile);
            return profile;
        }

        /// <summary>
        /// Same migration as in Authorize, for a user mapping's password keyed by decryptKey. With
        /// no known plain value to compare against, the first algorithm that gives any non-empty
        /// result is accepted, re-encrypted with the configured algorithm and saved through
        /// UpdateDb.
        /// </summary>
        private void UpdateUserMappingEncryptedPassword(string decryptKey, IUserMapping userMapping)
        {
            if (userMapping == null) return;
            CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();
            var _decodedValue =
                         cryptographyProvider.ExecuteCreation(EncryptionConfiguration, userMapping.DataModel.EncryptedPassword, true,
                            decryptKey)
                             .DecryptValue;
            if (string.IsNullOrEmpty(_decodedValue))
            {
                var allEncryptionType = Enum.GetValues(typeof(CryptographyAlgorithm))
                    .Cast<CryptographyAlgorithm>().Where(crypto => crypto != EncryptionConfiguration).ToList();

                foreach (CryptographyAlgorithm algorithm in allEncryptionType)
                {
                    _decodedValue = cryptographyProvider
                        .ExecuteCreation(algorithm, userMapping.DataModel.EncryptedPassword, true, decryptKey).DecryptValue;
                    if (!string.IsNullOrEmpty(_decodedValue))
                    {
                        var decipher = cryptographyProvider.ExecuteCreation(EncryptionConfiguration, _decodedValue, false, decryptKey);
                        userMapping.UserPassword = decipher;
                        userMapping.UpdateDb();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Throws ChangePasswordRequiredException to tell the caller what to do next. The
        /// ChangeOnLogon check runs before the Exempt check, so even an exempt user must change a
        /// first-time password. Exempt users skip expiry entirely.
        /// </summary>
        public Task ValidateUserLogon(VelvovoUsergroup user)
        {
            //Check the user has to change password 
            if (((user.Status & (long)USERS.ChangeOnLogon) > 0))
            {
                throw new ChangePasswordRequiredException(
                            $"You're required to change the password for the first time!", UserAuthentication.ActionRequired.ChangePwd);
            }
            // Validate Password Expiration

            //A user set to 'Exempt from password expiration' skips the expiration check
            if (((user.Status & (long)USERS.Exempt) > 0))
            {
                return Task.CompletedTask;
            }
            IConfig config = GetConfig();

            int passwordExpirationConfig = config.GetConfig(PasswordSettingsKey, PasswordExpirationKey).GetInt32(0);

            if (passwordExpirationConfig > 0)
            {
                // Dates come from the database clock, not the web server's clock.
                DateTime currentDateTime = GetUserRepository().GetCurrentDateTime();
                // A missing change date defaults to today, which gives a user the full period.
                var dateDiff = user.PasswordChangeDate.GetValueOrDefault(currentDateTime).Date - currentDateTime.Date;
                // Gives the days left. With 90 configured and a change 80 days ago, dateDiff is
                // -80 and the result is 10: no prompt, since 10 > 7. At 85 days it is 5 and a
                // change is recommended; at 90 or more it is 0 or less and a change is required.
                int userPasswordHasExpired = (int)dateDiff.TotalDays + passwordExpirationConfig;
                if (userPasswordHasExpired <= 0)
                {
                    //Password has expired. Show change password dialog.
                    throw new ChangePasswordRequiredException(
                        $"Your password has expired and must be changed.", UserAuthentication.ActionRequired.ChangePwd);
                }
                // With a missing node the default of 7 stays; with a node present, GetInt32 also
                // falls back to 7.
                IConfig warningData = config.GetConfig(PasswordSettingsKey, PasswordExpirationWarningKey);
                int configWaringData = 7;
                if (warningData != null)
                {
                    configWaringData = warningData.GetInt32(7);
                }
                if (userPasswordHasExpired <= configWaringData)
                {
                    //3 : Password will expire within passwordExpWarning days.
                    throw new ChangePasswordRequiredException(
                        $"Your password will be expired after {userPasswordHasExpired} days. Do you want to change the password right now?", UserAuthentication.ActionRequired.RecommendChangePwd);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Counts a failed logon for a known user. With threshold 3 and 2 failures stored, this
        /// attempt makes 3: the Disabled flag is set and saved, deactivation is audited, and the
        /// stored count is left as it was. Below the threshold the new count is saved. Every call
        /// audits the failure.
        /// </summary>
        public Task LoginFailedAuditAsync(VelvovoUsergroup user)
        {
            //Get max failed number which config on system
            int maxFailedLogOn = GetConfig().GetConfig(PasswordSettingsKey, ConsecutiveFailureKey).GetInt32(0);

            // Opens the user's subkey read-only and creates it on the first failure. SetValue is
            // then applied and persisted through registry.Save.
            var registry = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
            var userKey = registry.Users.OpenSubKey(user.UserName, false);
            if (userKey == null)
            {
                userKey = registry.Users.CreateSubKey(user.UserName);
            }

            // A missing value reads as 0, so the first failure counts as 1.
            int currentFailed = Convert.ToInt32(userKey.GetValue(UserAuthentication.LogonFailedKey, 0)) + 1;
            if (maxFailedLogOn != 0 && currentFailed >= maxFailedLogOn)
            {
                user.Status |= (long)USERS.Disabled;
                using (var repo = GetUserRepository())
                {
                    repo.Update(user);
                }

                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.Deactivated", new string[] { user.UserName, "is deactivated due to consecutive login failure'" }));
            }
            else
            {
                userKey.SetValue(LogonFailedKey, currentFailed);
                registry.Save();
            }

            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.FailedToLogOn.2", new string[] { user.UserName, "TRS Suite" }));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Call after a successful logon. It clears the user's failure count, records the database
        /// time as the last logon and audits the logon.
        /// </summary>
        public Task LoginAuditAsync(VelvovoUsergroup user)
        {
            #region Reset failed logon Attempt
            var registry = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
            var userKey = registry.Users.OpenSubKey(user.UserName, false);
            if (userKey == null)
            {
                userKey = registry.Users.CreateSubKey(user.UserName);
            }

            userKey.SetValue(UserAuthentication.LogonFailedKey, 0);
            registry.Save();
            #endregion

            #region Update Last logOn date
            using (var repo = GetUserRepository())
            {
                user.LastLogOnDate = repo.GetCurrentDateTime();
                repo.Update(user);
            }
            #endregion

            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.LoggedOn.2", new string[] { user.UserName, "TRS Suite" }));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the user only when it is an internal account with an email and without the
        /// deactivated bit 0x0100; otherwise returns null. ForgotPassword relies on this so that
        /// only internal accounts receive reset mail.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Domain.VelvovoUsergroup FindEligibleUserForResetPassword(string username)
        {
            VelvovoUsergroup user = null;
            using (var repo = GetUserRepository())
            {
                user = repo.FindUserByName(username);
            }

            if (user != null)
            {
                if (user.UserCategory == (int)UserType.InternalAccount && !string.IsNullOrEmpty(user.Email))
                {
                    long? dmsStatus = (user.Status & 0x0100); // Deactivated status = 0x0100
                    if (!(dmsStatus > 0))
                    {
                        return user;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Handles a forgot-password request. The result of each name's eligibility lookup is
        /// cached per client IP: false means the name is ineligible, true means key, email and
        /// first name are cached too. Every request is counted by ForgotPasswordSecurityCheck as a
        /// valid or invalid click, and SecurityClickException is thrown once the IP gets blocked.
        /// Returns true only when a reset mail went out.
        /// </summary>
        public async Task<bool> ForgotPassword(string clientIP, Dictionary<string, string> resources, string username)
        {
            const string userManagerSession = "{0}_ForgotPasswordSession";
            const string userManager = "{0}_ForgotPasswordManager";
            const string resetLinkSession = "{0}_ResetLinkTokenSession";
            const string resetLinkManager = "{0}_ResetLinkTokenManager";
            // Manager names embed the client IP, so counters and cached user data are kept per IP.
            // Requests for the same name from two IPs each do their own lookup.
            var sessionName = string.Format(userManagerSession, clientIP);
            var cacheManagerName = string.Format(userManager, clientIP);
            var cacheManager = GetCacheFactory().GetCacheManager(sessionName, cacheManagerName);
            var resetLinkSessionName = string.Format(resetLinkSession, clientIP);
            var resetLinkCacheManagerName = string.Format(resetLinkManager, clientIP);
            var cacheManagerResetLink = GetCacheFactory().GetCacheManager(resetLinkSessionName, resetLinkCacheManagerName);

            string authToken = "";
            long userKey = 0;
            string userEmail = string.Empty;
            string userFirstName = string.Empty;
            // Keys below are per user name inside the per-IP manager. userTokenCK matches the key
            // that GetUserInfo reads from the reset-link manager.
            var userKeyCK = $"{username}_key";
            var userEmailCK = $"{username}_email";
            var userFirstNameCK = $"{username}_firstname";
            var userTokenCK = $"{clientIP}_{username}_token";

            #region Security multiple Click check
            bool result = false;

            long? userKeyData = 0;

            // A cached answer for this name avoids a repository query on repeat clicks.
            var userNameExisted = cacheManager.GetData(username);
            if (userNameExisted != null)
            {
                // A known ineligible name still counts as an invalid click, and the method returns
                // false.
                if ((bool)userNameExisted == false)
                {
                    result = await ForgotPasswordSecurityCheck(clientIP, false);
                    if (!result)
                    {
                        throw new SecurityClickException(resources["Msg.ForgotPassword.AttemptCheckFailed"]);
                    }
                    return false;
                }
                else
                {
                    userKeyData = (long?)cacheManager.GetData(userKeyCK);
                    if (userKeyData != null)
                    {
                        result = await ForgotPasswordSecurityCheck(clientIP, true);
                        if (!result)
                        {
                            throw new SecurityClickException(resources["Msg.ForgotPassword.AttemptCheckFailed"]);
                        }

                        // Repeat requests rebuild the model from the cached values and send a new
                        // mail, each with a new token.
                        userKey = (long)userKeyData;
                        userEmail = (string)cacheManager.GetData(userEmailCK);
                        userFirstName = (string)cacheManager.GetData(userFirstNameCK);
                        ForgotPasswordUserModel user = new ForgotPasswordUserModel(username, userKey, userFirstName, userEmail);
                        authToken = await ForgotPassword(user, resources);

                        if (!string.IsNullOrEmpty(authToken))
                        {
                            // The value stored is the token id (Jti) returned by
                            // ForgotPassword(model). GetUserInfo compares it with the Jti in the
                            // link.
                            cacheManagerResetLink.AddOrUpdate(userTokenCK, authToken);
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        // Reached when the name is cached as eligible but its key entry is
                        // missing.
                        throw new System.Exception($"Invalid cache data for user {userNameExisted}");
                    }
                }
            }
            else
            {
                VelvovoUsergroup user = null;
                // First request for this name from this IP: the repository decides eligibility,
                // and the answer is cached below.
                user = FindEligibleUserForResetPassword(username);
                if (user == null)
                {
                    // Caches the negative result, so later clicks on the same name skip the
                    // lookup.
                    cacheManager.AddOrUpdate(username, false);

                    result = await ForgotPasswordSecurityCheck(clientIP, false);
                    if (!result)
                    {
                        throw new SecurityClickException("Forgot password security check failed - too many attempts");
                    }

                    return false;
                }
                else
                {
                    userKey = user.UserKey;
                    userEmail = user.Email;
                    userFirstName = user.FirstName;
                    // Caches the eligible user's data before the click check, so a request that
                    // gets the IP blocked still leaves the cache filled.
                    cacheManager.AddOrUpdate(username, true);
                    cacheManager.AddOrUpdate(userKeyCK, userKey);
                    cacheManager.AddOrUpdate(userEmailCK, userEmail);
                    cacheManager.AddOrUpdate(userFirstNameCK, userFirstName);

                    result = await ForgotPasswordSecurityCheck(clientIP, true);
                    if (!result)
                    {
                        throw new SecurityClickException("Forgot password security check failed - too many attempts");
                    }

                    ForgotPasswordUserModel userModel = new ForgotPasswordUserModel(username, userKey, userFirstName, userEmail);
                    authToken = await ForgotPassword(userModel, resources);
                    if (!string.IsNullOrEmpty(authToken))
                    {
                        cacheManagerResetLink.AddOrUpdate(userTokenCK, authToken);
                        return true;
                    }
                    else
                        return false;
                }
            }
            #endregion
        }

        /// <summary>
        /// Issues a reset token and emails it, auditing each step. The token carries Jti (a new
        /// GUID), Sid (the user key) and NameId (the user name). IssueToken records the Jti against
        /// the user name, and the method returns the Jti, not the signed token; only the email
        /// contains the signed token.
        /// </summary>
        public async Task<string> ForgotPassword(ForgotPasswordUserModel model, Dictionary<string, string> resources)
        {
            try
            {
                string username = model.Username;
                long userKey = model.UserKey;
                string userEmail = model.Email;
                string userFirstName = model.Firstname;
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(username, userKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.ClickedForgotPassword.1", new string[] { username }));

                List<Claim> additionalClaims = new List<Claim>();

                // generate a unique token ID
                string tokenId = Guid.NewGuid().ToString();

                // ResetPassword and GetUserInfo read these three claims back from the validated
                // token.
                additionalClaims.AddRange(new List<Claim>() {
                    new Claim(JwtRegisteredClaimNames.Jti, tokenId), // token ID
                    new Claim(JwtRegisteredClaimNames.Sid, userKey.ToString()), // user key
                    new Claim(JwtRegisteredClaimNames.NameId, username), // username
                });

                string authToken = await IssueToken(username, additionalClaims.ToArray());
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(username, userKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.CreatedToken.1", new string[] { username }));

                // send email
                await SendEmail(authToken, userEmail, userFirstName, resources);
                // If SendEmail returns false because SMTP is not configured, this audit still runs
                // and the token id is still returned.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(username, userKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.SentResetLinkEmail.1", new string[] { username }));

                return await Task.FromResult(tokenId);
            }
            catch (System.Exception ex)
            {
                Log.Error("ForgotPassword throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Send the reset password email with the reset link
        /// </summary>
        /// <param name="authToken"></param>
        /// <param name="userEmail"></param>
        /// <param name="userFirstName"></param>
        /// <param name="resources"></param>
        /// <returns></returns>
        public async Task<bool> SendEmail(string authToken, string userEmail, string userFirstName, Dictionary<string, string> resources)
        {
            // The template is formatted with {0} as the first name and {1} as the link.
            var template = resources[@"UserAuthentication.EmailTemplate"];
            var resetPasswordUrl = Configuration["Cors:Origins"];
            string data = "";

            if (String.IsNullOrEmpty(Configuration["SubSiteName"]))
            {
                // The token is URL-encoded, and the link is "<origin>/reset-password?token=…", or
                // "<origin>/<SubSiteName>/reset-password?token=…" when a sub-site is configured.
                data = WebUtility.UrlEncode(authToken);
                data = resetPasswordUrl + "/reset-password?token=" + data;
            }
            else
            {
                data = WebUtility.UrlEncode(authToken);
                data = $"{resetPasswordUrl}/{Configuration["SubSiteName"]}/reset-password?token={data}";
            }

            string sendTo = userEmail;
            string body = string.Format(template, userFirstName, data);
            string subject = "Reset password for your TRS Suite account";
            try
            {
                // Returns false instead of throwing when no SMTP server is configured or the
                // sender is blank.
                if (SmtpServer == null)
                {
                    return await Task.FromResult(false);
                }

                string sender = "TRS Admin";
                string sentFrom = SmtpSender;
                if (sentFrom.Trim() == string.Empty)
                {
                    return await Task.FromResult(false);
                }

                var from = new MailAddress(sentFrom, sender);
                MailMessage mailMessage = new MailMessage();
                mailMessage.From = from;

                // userEmail may hold several addresses separated by ';', and each one becomes a
                // recipient.
                foreach (var mailTo in sendTo.Split(';'))
                {
                    mailMessage.To.Add(mailTo);
                }
                mailMessage.Subject = subject;
                mailMessage.BodyEncoding = Encoding.UTF8;
                mailMessage.IsBodyHtml = true;
                mailMessage.Body = body;

                // Splits "host:port" into at most two parts; "mail:587" gives host "mail" and port
                // 587.
                var smtpConnection = SmtpServer.Split(":".ToCharArray(), 2);
                var client = new SmtpClient(smtpConnection[0]);

                // Credentials are applied before the port; with no SMTP user name configured, the
                // client keeps its defaults.
                InitializeSMTPCredential(client);

                if (smtpConnection.Length > 1)
                {
                    try
                    {
                        // A non-numeric port is logged and the client keeps its default port.
                        client.Port = Convert.ToInt32(smtpConnection[1]);
                    }
                    catch (FormatException ex)
                    {
                        Log.Error(ex);
                    }
                }

                client.Send(mailMessage);
                mailMessage.Dispose();
                client.Dispose();
                return await Task.FromResult(true);
            }
            catch (System.Exception ex)
            {
                Log.Error("SendEmail throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Sets credentials only when both an SMTP user name and password are configured. The
        /// configured password is stored encoded with OriginalHashCrypto and is decoded here
        /// without a key. Errors are logged and swallowed, so sending goes on with whatever was
        /// already set.
        /// </summary>
        public void InitializeSMTPCredential(SmtpClient client)
        {
            try
            {
                string smtpUsername = System.Configuration.ConfigurationManager.AppSettings["SMTPUsername"];
                if (!String.IsNullOrEmpty(smtpUsername))
                {
                    string smtpPassword = System.Configuration.ConfigurationManager.AppSettings["SMTPPassword"];
                    if (!String.IsNullOrEmpty(smtpPassword))
                    {
                        var decodedPassword =
                            CryptographyProvider.InitializeFactories()
                                .ExecuteCreation(CryptographyAlgorithm.OriginalHashCrypto, smtpPassword, true)
                                .DecryptValue;
                        client.Credentials = new NetworkCredential(smtpUsername, decodedPassword);

                        //EnableSSL
                        bool enableSSL = false;
                        // A missing or unparseable EnableSSL leaves enableSSL false.
                        bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["EnableSSL"], out enableSSL);
                        client.EnableSsl = enableSSL;
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed when initialize SMTP client credential: ", ex);
                }
            }
        }

        /// <summary>
        /// Changes the signed-in user's password. Both old and new values arrive encoded with
        /// OriginalHashCrypto and keyed by the user's name. The old value is re-encrypted with the
        /// configured algorithm and checked by user.CheckPassword. A wrong old password throws
        /// LogOnException; on success the method returns true.
        /// </summary>
        public Task<bool> ChangePassword(ChangingPasswordModel changingPwd)
        {
            /*Change the Way to use registry and separate Get User Information and Update User*/
            var apiLoginService = GetApiLoginService();
            var registry = GetRegistryFactory();
            var user = apiLoginService.User;
            CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();
            //decode received encoded string to get plain password
            var currentPassword =
                        cryptographyProvider.ExecuteCreation(CryptographyAlgorithm.OriginalHashCrypto, changingPwd.OldPassword, true, user.Name).DecryptValue;
            // Both values are decoded before the try block, so errors here are not logged by the
            // catch below.
            var newPassword =
                        cryptographyProvider.ExecuteCreation(CryptographyAlgorithm.OriginalHashCrypto, changingPwd.NewPassword, true, user.Name).DecryptValue;

            try
            {
                //check old password
                var inputPasswordString =
                               cryptographyProvider.ExecuteCreation(EncryptionConfiguration, currentPassword, false, user.Name);

                // The comparison is on encrypted values, so it works only while the stored
                // password uses the configured algorithm.
                if (!user.CheckPassword(inputPasswordString))
                {
                    throw new LogOnException(user, "Please check the old password.");
                }

                //encode and set new password                
                var newPasswordString =
                cryptographyProvider.ExecuteCreation(EncryptionConfiguration, newPassword, false, user.Name);

                // user.ChangePassword updates user.Passwords; that list is then joined with commas
                // into the stored form that Authorize splits.
                user.ChangePassword(newPasswordString);

                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.ID, (int)AuditTrailType.User.T_User, "AuditTrail.User.PasswordChanged.1", new string[] { user.Name }));

                //save to DB
                user.UpdatePassword(user.ID, string.Join(",", user.Passwords));
                // Clears any forced-change flag once the new password is stored, so
                // ValidateUserLogon stops demanding a change.
                if (user.ForceChangePassword)
                {
                    user.ForceChangePassword = false;
                    user.UpdateDb();
                }
            }
            catch (Exception ex)
            {
                Log.Error("ChangePassword throws exception", ex);
                throw;
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sets a new password from a reset link. The token must validate, and its Jti must equal
        /// the id stored under the user's registry subkey. The Sid claim must parse to a positive
        /// key of an active user. Bad or stale tokens return false; a missing or deactivated user
        /// throws InvalidUserOrPasswordException.
        /// </summary>
        public async Task<bool> ResetPassword(ResetPasswordModel resetPasswordModel, Dictionary<string, string> resources)
        {
            try
            {
                // A null result means GetToken rejected the token, whether for a bad signature,
                // expiry or any other error.
                var userInfo = await GetToken(resetPasswordModel.Token);

                if (userInfo == null)
                {
                    Log.Error("Invalid or expired reset password token");
                    return await Task.FromResult(false);
                }

                var guid = userInfo.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.Jti)?.Value;
                var username = userInfo.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId)?.Value;

                var registry = GetRegistryFactory().CreateRegistry(UserAuthentication.UserLogonFactoryKey);
                var userKey = registry.Users.OpenSubKey(username, false);

                // IssueToken stores the id as a value named after the user inside the user's own
                // subkey. A missing subkey or value reads as empty, which rejects the token.
                var storedTokenId = userKey == null ? string.Empty : Convert.ToString(userKey.GetValue(username, string.Empty));
                // Rejects a token whose id has been replaced by a newer request or deleted by an
                // earlier reset.
                if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(storedTokenId) || storedTokenId != guid)
                {
                    Log.Error($"Reset password token is no longer valid for user {username}");
                    return await Task.FromResult(false);
                }

                var accountKey = userInfo.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.Sid)?.Value;

                long userID;
                // A Sid that does not parse leaves userID at 0, which the next check rejects.
                long.TryParse(accountKey, out userID);

                if (userID <= 0)
                {
                    Log.Error($"Invalid user key in token: {accountKey}");
                    return await Task.FromResult(false);
                }

                VelvovoUsergroup user = null;
                using (var repo = GetUserRepository())
                {
                    user = repo.FindUserById(userID);
                }

                // Bit 0x0100 marks a deactivated user, as in Authorize.
                if (user == null || (user.Status & 0x0100) > 0)
                {
                    //failed; not have valid username
                    throw new InvalidUserOrPasswordException(resources["Msg.ResetPassword.GeneralError"]);
                }

                // Loads the full user object for the record, so the password history can be
                // updated the same way ChangePassword does.
                var user2 = velvoVoUser.GetUser(user, true);

                CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();
                //decode received encoded string to get plain password
                var passwordDecode =
                            cryptographyProvider.ExecuteCreation(CryptographyAlgorithm.OriginalHashCrypto, resetPasswordModel.NewPassword, true, user2.Name).DecryptValue;
                //encode and set new password                
                var newPasswordString =
                cryptographyProvider.ExecuteCreation(EncryptionConfiguration, passwordDecode, false, user2.Name);

                // The new password arrives encoded with OriginalHashCrypto and keyed by the user's
                // name; it was decoded and re-encrypted with the configured algorithm just above.
                user2.ChangePassword(newPasswordString);
                user2.UpdatePassword(user2.ID, string.Join(",", user2.Passwords));

                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.ResetPassword.1", new string[] { user.UserName }));

                // Clears a forced-change flag, as ChangePassword does.
                if (user2.ForceChangePassword)
                {
                    user2.ForceChangePassword = false;
                    user2.UpdateDb();
                }

                // delete token
                userKey.DeleteValue(user.UserName);
                // Persists the deletion of the stored token id, so the same link now fails the
                // check above.
                registry.Save();
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.DeletedToken.1", new string[] { user.UserName }));
                return await Task.FromResult(true);
            }
            catch (InvalidUserOrPasswordException ex)
            {
                Log.Error("ResetPassword throws exception", ex);
                throw;
            }
            catch (System.Exception ex)
            {
                Log.Error("ResetPassword throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the forgot-password option should be hidden for this name: for domain
        /// accounts and system users. Returns false for everyone else, unknown names included. The
        /// answer is cached per name in the class-wide cache manager, so a later change to the user
        /// is not seen while the entry remains.
        /// </summary>
        public bool VerifyInfo(string username)
        {
            try
            {
                var cacheKey = $"IsHiddenForgotPwd_{username}";
                var cacheManager = GetCacheFactory().GetCacheManager(string.Empty, typeof(UserAuthentication).FullName);
                // A cached true or false is returned without a repository query.
                var existedHidden = (bool?)cacheManager.GetData(cacheKey);
                if (existedHidden != null)
                {
                    return (bool)existedHidden;
                }
                VelvovoUsergroup user = null;
                using (var repo = GetUserRepository())
                {
                    user = repo.FindUserByName(username);
                }

                if (user != null)
                {
                    if (user.UserCategory == (int)UserType.DomainAccount)
                    {
                        cacheManager.AddOrUpdate(cacheKey, true);
                        return true;
                    }

                    if (user.IsSystem == 1)
                    {
                        cacheManager.AddOrUpdate(cacheKey, true);
                        return true;
                    }

                    cacheManager.AddOrUpdate(cacheKey, false);
                    return false;
                }
                cacheManager.AddOrUpdate(cacheKey, false);
                return false;
            }
            catch (System.Exception ex)
            {
                Log.Error("VerifyInfo throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks a reset link before the reset form is shown and returns the user's names, or null
        /// for an invalid link. Every call counts as a valid or invalid click for the client IP
        /// through ResetLinkSecurityCheck, and SecurityClickException is thrown once the IP gets
        /// blocked.
        /// </summary>
        public async Task<ResetPasswordUserInfo> GetUserInfo(string token, string clientIP, Dictionary<string, string> resources)
        {
            const string userManagerSession = "{0}_ResetLinkTokenSession";
            const string userManager = "{0}_ResetLinkTokenManager";
            var sessionName = string.Format(userManagerSession, clientIP);
            var cacheManagerName = string.Format(userManager, clientIP);
            var cacheManager = GetCacheFactory().GetCacheManager(sessionName, cacheManagerName);
            long userKey = 0;
            string userTokenCK = "";
            string firstNameCK = "";
            string lastNameCK = "";
            try
            {
                #region Token GUID check
                var userInfo = await GetToken(token);

                // An unreadable or expired token counts as an invalid click.
                if (userInfo == null)
                {
                    var resultFail = await ResetLinkSecurityCheck(clientIP, false);
                    if (!resultFail)
                    {
                        throw new SecurityClickException(resources["Msg.ResetLink.AttemptCheckFailed"]);
                    }

                    return null;
                }

                var username = userInfo.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId)?.Value;
                // Cache keys embed both the IP and the user name from the token. They match the
                // token key ForgotPassword wrote for the same IP.
                userTokenCK = $"{clientIP}_{username}_token";
                firstNameCK = $"{clientIP}_{username}_firstname";
                lastNameCK = $"{clientIP}_{username}_lastname";
                var resetLinkUsageToken = cacheManager.GetData(userTokenCK) as string;

                var guid = userInfo.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.Jti)?.Value;

                // When this IP's cache has no token id, for example because the link is opened
                // from another IP, the id is read from the registry value that IssueToken wrote.
                if (string.IsNullOrEmpty(resetLinkUsageToken))
                {
                    var registry = GetRegistryFactory().CreateRegistry(UserAuthentication.UserLogonFactoryKey);
                    var userTokenKey = registry.Users.OpenSubKey(username, false);
                    if (userTokenKey == null)
                    {
                        userTokenKey = registry.Users.CreateSubKey(username);
                    }

                    resetLinkUsageToken = Convert.ToString(userTokenKey.GetValue(username, string.Empty));
                }

                // A different id means a newer link has replaced this one or the link has already
                // been used.
                if (string.IsNullOrEmpty(resetLinkUsageToken) || resetLinkUsageToken != guid)
                {
                    var resultFail = await ResetLinkSecurityCheck(clientIP, false);
                    if (!resultFail)
                    {
                        throw new SecurityClickException(resources["Msg.ResetLink.AttemptCheckFailed"]);
                    }
                    return null;
                }
                // Even a valid link counts toward the per-IP limit, so repeated opens of one good
                // link can also block the IP.
                var result = await ResetLinkSecurityCheck(clientIP, true);
                if (!result)
                {
                    throw new SecurityClickException(resources["Msg.ResetLink.AttemptCheckFailed"]);
                }
                #endregion Token GUID check

                #region Validate TrsUser
                var _firstName = "";
                var _lastName = "";
                var firstName = cacheManager.GetData(firstNameCK) as string;
                var lastName = cacheManager.GetData(lastNameCK) as string;
                // Names are cached per IP and user, so repeated opens skip the repository. If
                // either name is empty, both are reloaded.
                if (string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(lastName))
                {
                    var sid = userInfo.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.Sid)?.Value;

                    // A Sid that does not parse leaves userKey at 0.
                    long.TryParse(sid, out userKey);

                    VelvovoUsergroup user = null;
                    using (var repo = GetUserRepository())
                    {
                        user = repo.FindUserById(userKey);
                    }

                    // A missing or deactivated user (bit 0x0100) makes the link invalid.
                    if (user == null || (user.Status & 0x0100) > 0)
                    {
                        //failed; not have valid username
                        throw new InvalidUserOrPasswordException(resources["Msg.ResetLink.InvalidResetLink"]);
                    }

                    _firstName = user.FirstName;
                    _lastName = user.LastName;
                    cacheManager.AddOrUpdate(firstNameCK, _firstName);
                    cacheManager.AddOrUpdate(lastNameCK, _lastName);
                }
                else
                {
                    _firstName = firstName;
                    _lastName = lastName;
                }

                return await Task.FromResult(new ResetPasswordUserInfo
                {
                    Firstname = _firstName,
                    Lastname = _lastName,
                    Username = username
                });
                #endregion Validate TrsUser
            }
            catch (SecurityClickException ex)
            {
                Log.Error("GetUserInfo", ex);
                throw;
            }
            catch (InvalidUserOrPasswordException ex)
            {
                Log.Error("GetUserInfo", ex);
                throw;
            }
            catch (System.Exception ex)
            {
                Log.Error("GetUserInfo throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Counts reset-link clicks per client IP within a window of IPAddressClickedRange minutes,
        /// keeping valid and invalid clicks apart. When either count reaches MaximumResetRetry,
        /// which defaults to 5, the IP is blocked, both counts are zeroed and false is returned.
        /// With the default and a 10-minute window, the fifth invalid click within 10 minutes of
        /// the window's start blocks the IP.
        /// </summary>
        public async Task<bool> ResetLinkSecurityCheck(string clientIP, bool validCLick)
        {
            int timeRange = AppSetting.IPAddressClickedRange;

            int noValidResetLinkClicks = 0;
            int noInvalidResetLinkClicks = 0;
            DateTime lastResetLinkClickTime;

            const string userManagerSession = "{0}_ResetLinkTokenSession";
            const string userManager = "{0}_ResetLinkTokenManager";
            var sessionName = string.Format(userManagerSession, clientIP);
            var cacheManagerName = string.Format(userManager, clientIP);
            var cacheManager = GetCacheFactory().GetCacheManager(sessionName, cacheManagerName);
            var lastClickTimeCK = $"{clientIP}_lastResetLinkClickTime";
            var noValidResetLinkClicksCK = $"{clientIP}_noValidResetLinkClicks";
            var noInvalidResetLinkClicksCK = $"{clientIP}_noInvalidResetLinkClicks";
            // A missing setting defaults to 5; a non-numeric value makes Convert.ToInt32 throw.
            int maximumClick = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["MaximumResetRetry"] ?? "5");

            // The first check for an IP starts the window at the current time.
            DateTime? lastClickTime = (DateTime?)cacheManager.GetData(lastClickTimeCK);
            if (lastClickTime == null)
            {
                lastResetLinkClickTime = DateTime.Now;
                cacheManager.AddOrUpdate(lastClickTimeCK, lastResetLinkClickTime);
            }
            else
            {
                lastResetLinkClickTime = (DateTime)lastClickTime;
            }

            int? noOfValidClicks = (int?)cacheManager.GetData(noValidResetLinkClicksCK);
            if (noOfValidClicks != null)
            {
                noValidResetLinkClicks = (int)noOfValidClicks;
            }

            int? noOfInvalidClicks = (int?)cacheManager.GetData(noInvalidResetLinkClicksCK);
            if (noOfInvalidClicks != null)
            {
                noInvalidResetLinkClicks = (int)noOfInvalidClicks;
            }

            // The window starts at the stored time and does not slide. Once it is older than the
            // range, the counts in hand start again from 0 and a new window begins now.
            if (lastResetLinkClickTime.AddMinutes(timeRange) < DateTime.Now)
            {
                noInvalidResetLinkClicks = 0;
                noValidResetLinkClicks = 0;
                cacheManager.AddOrUpdate(lastClickTimeCK, DateTime.Now);
            }

            // Only the counter of the click's own kind is incremented and written back to the
            // cache.
            if (validCLick)
            {
                noValidResetLinkClicks++;
                cacheManager.AddOrUpdate(noValidResetLinkClicksCK, noValidResetLinkClicks);

                //Check security threshold
                if (noValidResetLinkClicks >= maximumClick)
                {
                    // Blocking writes a timestamp through ResetPasswordIpBlockAsync, which only
                    // happens when IPAddressBlockTime is above 0. Zeroing the counts then lets the
                    // IP start fresh after the block.
                    await ResetPasswordIpBlockAsync(clientIP, "Reset Link");
                    cacheManager.AddOrUpdate(noInvalidResetLinkClicksCK, 0);
                    cacheManager.AddOrUpdate(noValidResetLinkClicksCK, 0);
                    return false;
                }
            }
            else
            {
                noInvalidResetLinkClicks++;
                cacheManager.AddOrUpdate(noInvalidResetLinkClicksCK, noInvalidResetLinkClicks);
                //Check security threshold
                if (noInvalidResetLinkClicks >= maximumClick)
                {
                    await ResetPasswordIpBlockAsync(clientIP, "Reset Link");
                    cacheManager.AddOrUpdate(noInvalidResetLinkClicksCK, 0);
                    cacheManager.AddOrUpdate(noValidResetLinkClicksCK, 0);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same per-IP window and limits as ResetLinkSecurityCheck, applied to forgot-password
        /// requests. It keeps its counts in the forgot-password manager under separate keys, so the
        /// two limits count independently.
        /// </summary>
        public async Task<bool> ForgotPasswordSecurityCheck(string clientIP, bool validCLick)
        {
            int timeRange = AppSetting.IPAddressClickedRange;
            int maximumClick = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["MaximumResetRetry"] ?? "5");

            const string userManagerSession = "{0}_ForgotPasswordSession";
            const string userManager = "{0}_ForgotPasswordManager";
            var sessionName = string.Format(userManagerSession, clientIP);
            var cacheManagerName = string.Format(userManager, clientIP);
            var cacheManager = GetCacheFactory().GetCacheManager(sessionName, cacheManagerName);
            int noValidClicks = 0;
            int noInvalidClicks = 0;
            var noValidClicksCK = $"{clientIP}_noValidUserFPClicks";
            var noInvalidClicksCK = $"{clientIP}_noInvalidUserFPClicks";
            DateTime lastClickTime;
            var lastClickTimeCK = $"{clientIP}_lastClickTime";

            // Missing counters start at 0.
            int? noOfValidClicks = (int?)cacheManager.GetData(noValidClicksCK);
            if (noOfValidClicks != null)
            {
                noValidClicks = (int)noOfValidClicks;
            }
            int? noOfInvalidClicks = (int?)cacheManager.GetData(noInvalidClicksCK);
            if (noOfInvalidClicks != null)
            {
                noInvalidClicks = (int)noOfInvalidClicks;
            }
            // The first check for an IP starts the window and stores its start time.
            DateTime? lastClickTimeData = (DateTime?)cacheManager.GetData(lastClickTimeCK);
            if (lastClickTimeData == null)
            {
                lastClickTime = DateTime.Now;
                cacheManager.AddOrUpdate(lastClickTimeCK, lastClickTime);
            }
            else
            {
                lastClickTime = (DateTime)lastClickTimeData;
            }

            // A window older than IPAddressClickedRange minutes starts over from now with both
            // counts at 0.
            if (lastClickTime.AddMinutes(timeRange) < DateTime.Now)
            {
                noValidClicks = 0;
                noInvalidClicks = 0;
                cacheManager.AddOrUpdate(lastClickTimeCK, DateTime.Now);
            }

            // Valid clicks (eligible names) and invalid clicks are limited separately, but either
            // one reaching the limit blocks the IP.
            if (validCLick)
            {
                noValidClicks++;
                cacheManager.AddOrUpdate(noValidClicksCK, noValidClicks);

                //Check security threshold
                if (noValidClicks >= maximumClick)
                {
                    await ResetPasswordIpBlockAsync(clientIP, "Forgot Password");
                    cacheManager.AddOrUpdate(noInvalidClicksCK, 0);
                    cacheManager.AddOrUpdate(noValidClicksCK, 0);
                    return false;
                }
            }
            else
            {
                noInvalidClicks++;
                cacheManager.AddOrUpdate(noInvalidClicksCK, noInvalidClicks);
                //Check security threshold
                if (noInvalidClicks >= maximumClick)
                {
                    await ResetPasswordIpBlockAsync(clientIP, "Forgot Password");
                    cacheManager.AddOrUpdate(noInvalidClicksCK, 0);
                    cacheManager.AddOrUpdate(noValidClicksCK, 0);
                    return false;
                }
            }
            return true;
        }
        #endregion ISSO specific function for authentication process
        /// <summary>
        /// Validates a reset token and returns it, or null when validation fails for any reason.
        /// Only the HMAC signature with the Tokens:Key secret and the lifetime are checked; issuer
        /// and audience are not. Only errors outside the validation itself, such as a missing key
        /// setting, are rethrown.
        /// </summary>
        public async Task<JwtSecurityToken> GetToken(string token)
        {
            try
            {
                CryptographyProvider.InitializeFactories();
                JwtSecurityTokenHandler hdr = new JwtSecurityTokenHandler();
                // The key is the UTF-8 bytes of the same Tokens:Key that IssueToken signs with.
                var key = Encoding.UTF8.GetBytes(Configuration["Tokens:Key"]);
                var validations = new TokenValidationParameters()
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(key),
                    ValidateIssuer = false,
                    ValidateAudience = false
                };

                try
                {
                    // ValidateToken throws on a bad signature or an expired lifetime; the cast
                    // then gives access to ValidTo and the claims.
                    hdr.ValidateToken(token, validations, out var tokenDetails);
                    var c = (JwtSecurityToken)tokenDetails;

                    // The handler allows a default clock skew of five minutes. This explicit UTC
                    // check makes a token expire exactly at ValidTo.
                    if (DateTime.UtcNow >= c.ValidTo)
                    {
                        Log.Error($"Token manually expired. Token expiry: {c.ValidTo}, Current UTC: {DateTime.UtcNow}");
                        throw new SecurityTokenExpiredException($"Token expired at {c.ValidTo}");
                    }

                    return c;
                }
                catch (SecurityTokenExpiredException e)
                {
                    // Expiry returns null, just as an invalid token does, so callers treat both
                    // alike.
                    Log.Error($"Token has expired. Token expiry: {e.Expires}, Current time: {DateTime.UtcNow}");
                    return null;
                }
                catch (Exception)
                {
                    Log.Error($"Token is invalid.");
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("GetToken", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks a proposed password against the configured policy and returns one entry per rule
        /// broken, each shaped { flag, type, option }; an empty list means it passes. DesEncode on
        /// the submitted value and user name provides CanDecode, DecryptValue (the plain password
        /// checked below) and EncryptValue (compared against the history).
        /// </summary>
        public async Task<List<object>> ValidateConfigPassword(ValidatePasswordModel model)
        {
            dynamic value = new { flag = false, type = "", option = "", };
            List<object> dataValidate = new List<object>();

            //Can NOT decode password
            var decipher = new DesEncode(model.Password, false, model.UserName);
            if (!decipher.CanDecode)
            {
                // The "canDecode" entry is added when CanDecode is false, and the remaining checks
                // still run on DecryptValue.
                value = new { flag = true, type = "canDecode", option = "" };
                dataValidate.Add(value);
            }

            // Validate configured password settings
            IConfig config = GetConfig();
            // Looks the user up by name without its domain. A null result skips the history check,
            // for example for a name with no account.
            IUser user = velvoVoUser.GetUser(model.UserName, false);

            // Defaults when values are missing: minimum 2, maximum 30, history of 5. The two
            // boolean rules are on only when their value is exactly "1".
            int minLength = config.GetConfig(PasswordSettingsKey, "Minimum Password").GetInt32(2);
            int maxLength = config.GetConfig(PasswordSettingsKey, PasswordMaxLength).GetInt32(30);
            int previousPasswordCount = config.GetConfig(PasswordSettingsKey, "Previous Passwords").GetInt32(5);
            bool combineAlphaNumerical = (config.GetConfig(PasswordSettingsKey, "Combine AlphaNumeric").StringValue == "1" ? true : false);
            bool cannotContainUserName = (config.GetConfig(PasswordSettingsKey, "Cannot Contain Username").StringValue == "1" ? true : false);

            var password = decipher.DecryptValue;

            // Repeated password
            if (user != null)
            {
                // The history check compares encrypted forms, so a reused password is caught only
                // if it encrypts to the same string as its stored entry.
                var encryptPassword = decipher.EncryptValue;

                // Checks at most previousPasswordCount entries from the start of user.Passwords.
                // Each match adds its own "maxCount" entry.
                for (int index = 0; index < user.Passwords.Count && index < previousPasswordCount; ++index)
                {
                    if (encryptPassword == user.Passwords[index].ToString())
                    {
                        value = new { flag = true, type = "maxCount", option = previousPasswordCount };
                        dataValidate.Add(value);
                    }
                }
            }

            // MinLength
            if (minLength > 0 && minLength > password.Length)
            {
                // A minimum of 0 turns this rule off; with 8 configured, a 6-character password is
                // flagged.
                value = new { flag = true, type = "minLength", option = minLength };
                dataValidate.Add(value);
            }

            // MaxLength
            if (maxLength > 0 && maxLength < password.Length)
            {
                // A maximum of 0 turns this rule off.
                value = new { flag = true, type = "maxLength", option = maxLength };
                dataValidate.Add(value);
            }

            // CombineAlphaNumerical
            if (combineAlphaNumerical)
            {
                // Only when "Combine AlphaNumeric" is on does ValidatePassword require mixed
                // character classes.
                if (!ValidatePassword(password))
                {
                    value = new { flag = true, type = "alphaNum", option = "" };
                    dataValidate.Add(value);
                }
            }

            // cannotContainUsername
            if (cannotContainUserName)
            {
                string userName = model.UserName;
                // containUsername is true when the password does not contain the user name, hence
                // the negation below. With user "jdoe", "Jdoe99!" is flagged because the
                // comparison ignores case. First and last name are checked the same way when
                // given.
                bool containUsername = !password.ToLower().Contains(userName.ToLower());

                bool containFirstName = false;
                bool containLastName = false;

                if (!string.IsNullOrEmpty(model.FirstName))
                {
                    containFirstName = password.ToLower().Contains(model.FirstName.ToLower());
                }

                if (!string.IsNullOrEmpty(model.LastName))
                {
                    containLastName = password.ToLower().Contains(model.LastName.ToLower());
                }

                if ((!containUsername) | containFirstName | containLastName)
                {
                    value = new { flag = true, type = "containUsername", option = "" };
                    dataValidate.Add(value);
                }
            }

            // Runs whatever the settings say; a missing or unreadable list makes this check pass.
            if (IsCommonPassword(password))
            {
                value = new { flag = true, type = "isCommonPassword", option = "" };
                dataValidate.Add(value);
            }

            return await Task.FromResult(dataValidate);
        }

        /// <summary>
        /// Requires at least one lowercase letter, one uppercase letter, one digit and one of . : =
        /// * ^ / $ # _ + @ &amp; % -, and allows no other characters. "Abc1#" passes; "Abc1!" fails
        /// because ! is not allowed, and "abc1#" fails for lack of an uppercase letter. Length is
        /// left to the min and max checks.
        /// </summary>
        private bool ValidatePassword(string passWord)
        {
            // combinded alphabet & numerical & special character
            Regex rx = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[.:=*^/$#_+@&%-])[A-Za-z\d.:=*^/$#_+@&%-]*$");

            return rx.IsMatch(passWord);
        }

        public bool IsCommonPassword(string password)
        {
            string globalPath = "";

            /* Check if COMMON_PASSWORD_FILE is Rooted
                 If Not Rooted -> BaseDirectory + COMMON_PASSWORD_FILE as globalPath
            */
            if (!Path.IsPathRooted(COMMON_PASSWORD_FILE))
            {
                // A relative name is resolved against the application base directory.
                globalPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, COMMON_PASSWORD_FILE);
            }

            try
            {
                // Reads the whole file on every call, line by line, and returns at the first
                // match.
                using (StreamReader rdr = new StreamReader(globalPath))
                {
                    while (!rdr.EndOfStream)
                    {
                        /* 
                           Example of file: common_password.csv
                           password,many,value,uppercase,lowercase
                           123456,4766,1,0,0
                           ^^^^^^, we just need 123456
                        */
                        String[] lines = rdr.ReadLine().Split(';');
                        //Get the first line and split into array by ","
                        String[] lstCom = lines[0].Split(',');
                        //lstCom[0] is the password at common_password.csv
                        if (password.ToUpper().Equals(lstCom[0].ToUpper()))
                        {
                            // The match compares the first comma field of the line, in upper case.
                            // A header line starting with "password" therefore also counts as a
                            // common password.
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // Any read error, a missing file included, returns false, so a password is treated
                // as not common when the list is unavailable.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes one logoff audit entry per product for the signed-in user. Without a signed-in
        /// user nothing is recorded.
        /// </summary>
        public Task SignOut(List<string> products)
        {
            var apiLoginService = GetApiLoginService();
            IUser user = apiLoginService.User;
            if (user != null)
            {
                foreach (var _product in products)
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.ID, (int)AuditTrailType.User.T_User, "AuditTrail.User.LoggedOff.2", new string[] { user.Name, _product }));
            }
            return Task.CompletedTask;
        }

        public async Task<List<int>> GetUserSettings()
        {
            try
            {
                List<int> settings = new List<int>();
                //get user setting            
                int userLengthData = GetConfig().GetConfig(UserSettingsKey, UserMaxLength).GetInt32(_defaultUsernameLength);  //Max Length              
                // The list is positional: index 0 is the maximum user-name length (config or 100),
                // index 1 the maximum password length from _configBusiness.
                settings.Add(userLengthData);
                int passwordLengthData = _configBusiness.GetMaximumPasswordLength();
                settings.Add(passwordLengthData);                
                return await Task.FromResult(settings);
            }
            catch (System.Exception ex)
            {
                Log.Error("GetUserSettings", ex);
                throw ex;
            }
        }

        public async Task<bool> IsValidUser(string userName)
        {
            // Surrounding spaces are trimmed before the check, here and in the two methods below;
            // each one delegates to a method on a new user object.
            string csiUsername = userName.Trim();
            var userInfo = CreateTrsUser();
            if (!userInfo.IsValid(csiUsername))
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        // Validate login with username and email
        public async Task<bool> IsValidLoginUser(string userName)
        {
            string csiUsername = userName.Trim();
            var userInfo = CreateTrsUser();
            if (!userInfo.IsValidLogin(csiUsername))
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        public async Task<bool> IsValidLoginEmail(string userName)
        {
            string csiUsername = userName.Trim();
            var userInfo = CreateTrsUser();
            if (!userInfo.IsEmailValid(csiUsername))
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Block IPAddress if monitored accessd exceed threshold
        /// </summary>        
        /// <param name="IPAddress"></param>
        public Task ResetPasswordIpBlockAsync(string IPAddress, string action)
        {
            // Blocks an IP by storing the current time under the "IP Address" config node, with
            // the IP as the value name; ValidateLockIp reads it. Nothing is stored when
            // IPAddressBlockTime is 0 or less. The admin notification and the audit, whose actor
            // is the placeholder user record, go out only with the block.
            int timeRange = AppSetting.IPAddressBlockTime;
            VelvovoUsergroup user = null;
            using (var repo = GetUserRepository())
            {
                user = repo.FindUserByName(UnKnowUserName);
            }

            if (timeRange > 0)
            {
                var registry = GetRegistryFactory().CreateRegistry(UserAuthentication.UserLogonFactoryKey);
                var userKey = registry.Users.OpenSubKey(IPAddress, false);
                if (userKey == null)
                {
                    userKey = registry.Users.CreateSubKey(IPAddress);
                }

                // The time is written with DateTime.Now.ToString(), so ValidateLockIp parses it
                // under the same culture.
                var config = GetConfig();
                config.Name = IPAddressKey;
                config.ValueName = IPAddress;
                config.StringValue = DateTime.Now.ToString();
                config.Save();
                string notifyMessage = IPAddress + " is blocked due to consecutive " + action + " clicks.";
                SendNotificationToAdmin(IPAddress, notifyMessage);
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.IPAddressBlocked.2", new string[] { IPAddress, action }));
            }

            return Task.CompletedTask;

        }

        /// <summary>
        /// Block IPAddress if failed Logon attempts exceed threshold
        /// </summary>        
        /// <param name="IPAddress"></param>
        public Task LoginFailedAuditAsync(string IPAddress, string userName, string notifyAdminMessage)
        {
            // Records a failed logon by IP, audited under the placeholder user record with the IP
            // and attempted name. When blocking is enabled, failures are counted per IP against
            // the same "Consecutive Failure" threshold that applies per user. With threshold 3,
            // the third failure stores the block time, resets the IP's count to 0, notifies the
            // admins and audits the block.
            int timeRange = AppSetting.IPAddressBlockTime;
            VelvovoUsergroup user = null;
            using (var repo = GetUserRepository())
            {
                user = repo.FindUserByName(UnKnowUserName);
            }

            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.FailedToLogOn.3", new string[] { IPAddress, userName }));

            if (timeRange > 0)
            {
                //Get max failed number which config on system
                int maxFailedLogOn = GetConfig().GetConfig(PasswordSettingsKey, ConsecutiveFailureKey).GetInt32(0);

                var registry = GetRegistryFactory().CreateRegistry(UserAuthentication.UserLogonFactoryKey);
                var userKey = registry.Users.OpenSubKey(IPAddress, false);
                if (userKey == null)
                {
                    userKey = registry.Users.CreateSubKey(IPAddress);
                }

                // A missing count reads as 0, so the first failure for an IP counts as 1.
                int currentFailed = Convert.ToInt32(userKey.GetValue(UserAuthentication.LogonFailedKey, 0)) + 1;
                if (maxFailedLogOn != 0 && currentFailed >= maxFailedLogOn)
                {
                    var config = GetConfig();
                    config.Name = IPAddressKey;
                    config.ValueName = IPAddress;
                    config.StringValue = DateTime.Now.ToString();
                    config.Save();
                    userKey.SetValue(UserAuthentication.LogonFailedKey, 0);
                    registry.Save();
                    // The admin message is the IP followed by the caller's text.
                    string notifyMessage = IPAddress + " " + notifyAdminMessage;
                    SendNotificationToAdmin(IPAddress, notifyMessage);
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.UserName, user.UserKey, (int)AuditTrailType.User.T_User, "AuditTrail.User.IPAddressBlocked", new string[] { IPAddress }));
                }
                else
                {
                    userKey.SetValue(UserAuthentication.LogonFailedKey, currentFailed);
                    registry.Save();
                }
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// Check IPAddress is blocked or not
        /// </summary>
        /// <returns></returns>        
        public async Task<bool> ValidateLockIp(string IPAddress)
        {
            // An IP counts as blocked while its stored time plus IPAddressBlockTime minutes is at
            // or after now. A block at 10:00 with 30 minutes lasts through 10:30, and an IP with
            // no stored value is not blocked.
            var ipAddress = GetConfig().GetConfig(IPAddressKey, IPAddress);
            if (ipAddress.StringValue != null)
            {
                var latestTime = DateTime.Parse(ipAddress.StringValue);
                //the block time comes from the setting
                int timeRange = AppSetting.IPAddressBlockTime;
                // Blocks expire on their own; the stored value is not cleared when the time
                // passes.
                latestTime = latestTime.AddMinutes(timeRange);
                //if lastest time is large or equal than current time
                if (DateTime.Compare(latestTime, DateTime.Now) >= 0)
                {
                    return await Task.FromResult(true);
                }
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Reset Failed Login Number when success
        /// </summary>        
        /// <param name="IPAddress"></param>
        public Task ResetNumberOfLogonFailed(string IPAddress)
        {
            // Zeroes the IP's failure count after a successful logon, creating the subkey if it is
            // missing.
            var registry = GetRegistryFactory().CreateRegistry(UserAuthentication.UserLogonFactoryKey);
            var ipRegistry = registry.Users.OpenSubKey(IPAddress, false);
            if (ipRegistry == null)
            {
                ipRegistry = registry.Users.CreateSubKey(IPAddress);
            }

            ipRegistry.SetValue(UserAuthentication.LogonFailedKey, 0);
            registry.Save();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Notifies the configured group about an IP event, with the request host in upper case in
        /// the subject. The first ADMINISTRATORS member with an email becomes the notification's
        /// UserName. Nothing is sent when the configured group does not exist, and a current HTTP
        /// context is required for the host.
        /// </summary>
        public async Task SendNotificationToAdmin(string IPAddress, string notifyMessage)
        {
            string message = notifyMessage;
            string subject = "System Alert on {0}";

            // Get NotificationEmailGroup
            string notificationEmailGroup = NotificationEmailGroup;

            // Get Administrators users group info
            var administratorGroup = GetUserGroupService().GetUserGroup(notificationEmailGroup);
            // The host is read before the group check, so it needs an active request even when no
            // message ends up sent.
            var host = _httpContextAccessor.HttpContext.Request.Host.Value;
            if (administratorGroup != null)
            {
                //send message to group admin

                // Prepare NotificationData
                var notification = new NotificationModel
                {
                    Message = message,
                    NotificationType = (int)NotificationType.ToUser,
                    GroupId = administratorGroup.ID,
                    AccessType = (long)ACCESS_TYPE.ACCESS_USER,
                    Subject = string.Format(subject, host.ToUpper())
                };

                // Get admin users
                var adminUser = GetUserGroupService().GetUserGroup(AdministratorsGroup).GetRelations(false).ToArray()
                    .FirstOrDefault(u => !string.IsNullOrEmpty(((IUser)u).DataModel.Email));

                if (adminUser != null)
                {
                    notification.UserName = ((IUser)adminUser).DataModel.UserName;
                }

                // Call MqMessageSender
                var service = _notificationMessageService();
                // The notification goes to the whole group through GroupId; UserName is set only
                // when an administrator with an email was found.
                service.Notify(notification);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Multi-product for SSO.
        /// </summary>
        /// <param name="products"></param>
        public async Task<bool> LoginProductAuditAsync(List<string> products)
        {
            // Returns false when nobody is signed in; otherwise writes one logon audit entry per
            // product.
            IUser user = GetApiLoginService().User;
            if (user == null)
            {
                return await Task.FromResult(false);
            }
            else
            {
                foreach (var _product in products)
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.Name, user.ID, (int)AuditTrailType.User.T_User, "AuditTrail.User.LoggedOn.2", new string[] { user.Name, _product }));
            }
            return await Task.FromResult(true);
        }

        public async Task<bool> LogOffProductAuditAsync(List<string> products)
        {
            // Same as LoginProductAuditAsync, but records logoffs.
            IUser user = GetApiLoginService().User;
            if (user == null)
            {
                return await Task.FromResult(false);
            }
            else
            {
                foreach (var _product in products)
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.Name, user.ID, (int)AuditTrailType.User.T_User, "AuditTrail.User.LoggedOff.2", new string[] { user.Name, _product }));
            }
            return await Task.FromResult(true);
        }

        public async Task<bool> AcceptOldTlsAuditAsync(string tlsVersion)
        {
            // Records that the signed-in user accepted the given older TLS version; returns false
            // when nobody is signed in.
            IUser user = GetApiLoginService().User;
            if (user == null)
            {
                return await Task.FromResult(false);
            }
            else
            {
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.Name, user.ID, (int)AuditTrailType.User.T_User, "AuditTrail.User.AcceptOldTlsVersion.1", new string[] { tlsVersion }));
                return await Task.FromResult(true);
            }
        }

        private string _notificationEmailGroup;

        /// <summary>
        /// Lazy: the first read takes "IPAddress:NotificationEmailGroup" from settings and falls
        /// back to ADMINISTRATORS when it is empty or the read throws. The result is kept for the
        /// life of this instance.
        /// </summary>
        public string NotificationEmailGroup
        {
            get
            {
                if (_notificationEmailGroup == null)
                {
                    try
                    {
                        string data = _appSetting["IPAddress:NotificationEmailGroup"];
                        if (!string.IsNullOrEmpty(data))
                        {
                            _notificationEmailGroup = data;
                        }
                        else
                        {
                            _notificationEmailGroup = AdministratorsGroup;
                        }
                    }
                    catch
                    {
                        _notificationEmailGroup = AdministratorsGroup;
                    }
                }
                return _notificationEmailGroup;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Clears the cached configuration and most factories, so methods that use them fail
            // after Dispose. The cache, SSO profile and group factories are kept.
            _configuration = null;
            GetConfiguration = null;
            GetUserRepository = null;
            GetAuthenticateProvider = null;
            GetConfig = null;
            GetRegistryFactory = null;
            GetApiLoginService = null;
            GetUserDomainService = null;
        }

        /// <summary>
        /// Supplies the current request, whose host SendNotificationToAdmin puts in the alert
        /// subject.
        /// </summary>
        protected IHttpContextAccessor _httpContextAccessor;

        public Task<string> IssueToken(string userName, Claim[] claims)
        {
            //restruct a token (usrname, website, expires, use token key for generating)
            SigningCredentials creds = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration["Tokens:Key"])), SecurityAlgorithms.HmacSha512);

            // Lifetime in minutes comes from Tokens:ResetPasswordExpires and defaults to 15, so a
            // token issued now is valid until 15 minutes later, in UTC.
            int timeExpire = Convert.ToInt32(Configuration["Tokens:ResetPasswordExpires"] ?? "15");
            DateTime expires = DateTime.UtcNow.AddMinutes(timeExpire);
            // Tokens:Issuer serves as both issuer and audience, and the token is signed with
            // HMAC-SHA512 over the UTF-8 bytes of Tokens:Key, which GetToken verifies.
            JwtSecurityToken hdrToken = new JwtSecurityToken(Configuration["Tokens:Issuer"], Configuration["Tokens:Issuer"], claims, DateTime.UtcNow, expires, creds);
            // Generate token
            string authToken = new JwtSecurityTokenHandler().WriteToken(hdrToken);

            //save the token into database
            var registry = GetRegistryFactory().CreateRegistry(UserAuthentication.UserLogonFactoryKey);
            // The id is stored in a subkey named after the user, under a value with the same name.
            // The subkey is created on the first request.
            var userKey = registry.Users.OpenSubKey(userName, false);
            if (userKey == null)
            {
                userKey = registry.Users.CreateSubKey(userName);
            }
            // Reads the Jti from the claims supplied by the caller. A new token overwrites the
            // previous id, so only the latest link for a user stays valid.
            var guid = claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.Jti)?.Value;
            userKey.SetValue(userName, guid);
            registry.Save();

            return Task.FromResult(authToken);
        }

        /// <summary>
        /// Carried by ChangePasswordRequiredException from ValidateUserLogon: ChangePwd means a
        /// change is required (first logon or expired), RecommendChangePwd means expiry is near and
        /// the change is optional.
        /// </summary>
        public enum ActionRequired
        {
            None = 0,
            ChangePwd = 1,
            RecommendChangePwd = 2,
        }

    }

}
