/*
 * Handles two-factor authenticator flows against ASP.NET Identity's UserManager: reading setup
 * info, verifying a TOTP code, registering, removing and regenerating an authenticator key. A
 * caller is either already logged in (LoginService.User is set) or part-way through login, where
 * it sends a user name and a temp session id; the per-user "MFA-TokenBag" cache manager maps that
 * id to the user id. When a pre-login code is valid, InitializeUserSession copies the staged user
 * info into the user's info cache, registers the session id in the distributed cache and returns
 * the staged token. When a pre-login code is invalid, HandleMfaFailedAttempt records the login
 * failure. Dependencies are injected by Unity as factory delegates and are resolved lazily.
 * GetMfaInfo, VerifyTOTP and RegisterMFA turn exceptions into Failed with an error key, while
 * RemoveMFA and RegenerateMFAInfo let exceptions reach the caller.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Core.Enums;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Configuration;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Each lazily resolved dependency is kept in a field, so one instance keeps reusing the first
    /// UserManager, cache factory, login service and helper it resolved.
    /// </summary>
    public class MFABusiness
    {
        #region Properties

        /// <summary>
        /// The logger is keyed to the declaring type, so every entry from this class shares one
        /// logger name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        protected Func<IStringLocalizerFactory> LocalizerFactory { get; set; }

        private IStringLocalizer _commonLocalizer;
        /// <summary>
        /// Created on first read from the CommonResource resources; it is used only for the
        /// consecutive-login-failure message.
        /// </summary>
        protected IStringLocalizer CommonLocalizer
        {
            get
            {
                if (_commonLocalizer == null)
                {
                    _commonLocalizer = LocalizerFactory().Create(typeof(CommonResource));
                }
                return _commonLocalizer;
            }
        }

        [Dependency]
        public Func<UserManager<ApplicationUser>> UserManagerFunc { get; set; }

        private UserManager<ApplicationUser> _userManager;
        /// <summary>
        /// Stays null when UserManagerFunc was not injected; otherwise the first resolved manager
        /// serves every later call on this instance.
        /// </summary>
        protected UserManager<ApplicationUser> UserManager
        {
            get
            {
                if (_userManager == null && UserManagerFunc != null)
                {
                    _userManager = UserManagerFunc.Invoke();
                }
                return _userManager;
            }
        }

        [Dependency]
        public Func<ICacheFactory> CacheFactoryFunc { get; set; }

        private ICacheFactory _cacheFactory;
        protected ICacheFactory CacheFactory
        {
            get
            {
                if (_cacheFactory == null && CacheFactoryFunc != null)
                {
                    _cacheFactory = CacheFactoryFunc();
                }
                return _cacheFactory;
            }
        }

        [Dependency]
        public Func<IDistributedCache> DistributedCacheFunc { get; set; }

        private IDistributedCache _distributedCache;
        protected IDistributedCache DistributedCache
        {
            get
            {
                if (_distributedCache == null && DistributedCacheFunc != null)
                {
                    _distributedCache = DistributedCacheFunc();
                }
                return _distributedCache;
            }
        }

        [Dependency]
        public Func<ILoginService> LoginServiceFunc { get; set; }

        private ILoginService _loginService;
        protected ILoginService LoginService
        {
            get
            {
                if (_loginService == null && LoginServiceFunc != null)
                {
                    _loginService = LoginServiceFunc();
                }
                return _loginService;
            }
        }

        /// <summary>
        /// Unlike the cached properties, these three delegates are invoked on every use, and the
        /// auth service and repository they return are disposed right after each use.
        /// </summary>
        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        [Dependency]
        public Func<UserAuthentication> GetUserAuth { get; set; }

        [Dependency]
        public Func<IDBUserGroupRepository> GetUserRepository { get; set; }

        [Dependency]
        public Func<IServiceHelper> ServiceHelperFunc { get; set; }

        private IServiceHelper _serviceHelper;
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && ServiceHelperFunc != null)
                {
                    _serviceHelper = ServiceHelperFunc();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Identity looks up the token provider by this name in every VerifyTwoFactorTokenAsync
        /// call below.
        /// </summary>
        private const string TokenProviderName = "TrsTokenProvider";

        /// <summary>
        /// These are message keys, not display text; they are returned in MFAResponseModel.Message.
        /// </summary>
        private const string MissingParams = "admin_mfa_missing_params";
        private const string Unauthorized = "admin_mfa_unauthorized";
        private const string UserNotFound = "admin_mfa_user_not_found";
        private const string AppUserNotFound = "admin_mfa_app_user_not_found";
        private const string UnknownError = "admin_mfa_unknown_error";

        /// <summary>
        /// Scoped per user name, this cache manager holds the pre-login MFA state: temp session id
        /// to user id, user name to an object[] of user info, plus "SessionId" and "ObjectToken"
        /// entries.
        /// </summary>
        private const string MFACacheManagerName = "MFA-TokenBag";

        /// <summary>
        /// Evaluated anew on every read, so each check in VerifyTOTP and RegisterMFA asks
        /// LoginService again.
        /// </summary>
        private bool IsLoggedIn => LoginService.User != null;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the shared key and QR code URI for setting up an authenticator app. The target
        /// user is the logged-in user unless a temp session id is given, in which case the cached
        /// id wins. UserName is required in both cases.
        /// </summary>
        public async Task<MFAResponseModel> GetMfaInfo(MFARequestModel model)
        {
            var res = new MFAResponseModel();
            // With no logged-in user and no temp session, this stays empty and the id lookup below
            // runs with "".
            string userId = LoginService?.User?.ID.ToString() ?? string.Empty;

            try
            {
                if (string.IsNullOrEmpty(model.UserName))
                {
                    res.Result = MFAResultType.Failed;
                    res.Message = MissingParams;
                    LogMissingParams(nameof(GetMfaInfo), nameof(model.UserName));
                    return res;
                }

                if (!string.IsNullOrEmpty(model.TempSessionId))
                {
                    // An expired or missing cache entry gives "", which is reported as
                    // Unauthorized rather than Failed.
                    userId = CacheFactory.GetCacheManager(model.UserName, MFACacheManagerName).GetData(model.TempSessionId)?.ToString() ?? "";

                    if (string.IsNullOrEmpty(userId))
                    {
                        res.Result = MFAResultType.Unauthorized;
                        res.Message = UserNotFound;
                        Log.Error($"{nameof(GetMfaInfo)}: The user {model.UserName} was not found with tempSessionId: {model.TempSessionId}");
                        return res;
                    }
                }

                var user = await UserManager.FindByIdAsync(userId);
                if (user == null)
                {
                    res.Result = MFAResultType.Failed;
                    res.Message = AppUserNotFound;
                    return res;
                }

                // A pre-login temp session may only read setup info while two-factor is not yet
                // enabled for the account.
                if (!string.IsNullOrEmpty(model.TempSessionId) && user.TwoFactorEnabled)
                {
                    res.Result = MFAResultType.Unauthorized;
                    res.Message = Unauthorized;
                    return res;
                }

                // Null when the setting is absent or empty; the value is passed on as the app name
                // for the authenticator URI.
                string appName = GetStringConfiguration("MFA.AuthenticatorUri");
                // The loader's response is returned as is, so its Result and Message come from
                // that extension.
                return await user.LoadSharedKeyAndQrCodeUriAsync(UserManager, appName);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetMfaInfo)} throws an exception: ", ex);
                res.Result = MFAResultType.Failed;
                res.Message = UnknownError;
            }

            return res;
        }

        /// <summary>
        /// Logged-in callers verify against their own account and need no temp session. Pre-login
        /// callers must send UserName, TempSessionId and Code. A null Code on the logged-in path
        /// throws at the Replace below and ends as UnknownError.
        /// </summary>
        public async Task<MFAResponseModel> VerifyTOTP(MFARequestModel model, string clientIP = null)
        {
            var res = new MFAResponseModel();
            ICacheManager mfaCacheManager = null;
            try
            {
                var userId = "";
                if (IsLoggedIn)
                {
                    userId = LoginService.User.ID.ToString() ?? "";
                }
                else
                {
                    if (string.IsNullOrEmpty(model.UserName)
                        || string.IsNullOrEmpty(model.TempSessionId)
                        || string.IsNullOrEmpty(model.Code)
                    )
                    {
                        res.Result = MFAResultType.Failed;
                        res.Message = MissingParams;
                        LogMissingParams(nameof(VerifyTOTP), nameof(model.UserName), nameof(model.TempSessionId), nameof(model.Code));
                        return res;
                    }

                    // Kept in a local because InitializeUserSession later reads the staged session
                    // data from this same manager.
                    mfaCacheManager = CacheFactory.GetCacheManager(model.UserName, MFACacheManagerName);
                    userId = mfaCacheManager.GetData(model.TempSessionId)?.ToString() ?? "";
                    if (string.IsNullOrEmpty(userId))
                    {
                        res.Result = MFAResultType.Unauthorized;
                        res.Message = UserNotFound;
                        Log.Error($"{nameof(VerifyTOTP)}: The user {model.UserName} was not found with tempSessionId: {model.TempSessionId}");
                        return res;
                    }
                }

                var user = await UserManager.FindByIdAsync(userId);
                if (user == null)
                {
                    res.Result = MFAResultType.Failed;
                    res.Message = AppUserNotFound;
                    return res;
                }

                // Spaces and dashes are stripped, so "123 456" or "123-456" both become "123456"
                // before verification.
                var verificationCode = model.Code.Replace(" ", string.Empty).Replace("-", string.Empty);

                var is2faTokenValid = await UserManager.VerifyTwoFactorTokenAsync(
                    user, TokenProviderName, verificationCode);

                if (is2faTokenValid)
                {
                    if (!IsLoggedIn)
                    {
                        // The cached id must parse as a long; a non-numeric value throws here and
                        // ends as UnknownError.
                        AuditMfaAction(long.Parse(userId), user.UserName, "AuditTrail.User.MFA.Login.Valid.1", user.UserName);
                        // A valid pre-login code completes login: the session is built from the
                        // staged cache data, and the failure counter for the client IP is reset
                        // when an IP is given.
                        InitializeUserSession(user, mfaCacheManager, ref res);


                        if (!string.IsNullOrEmpty(clientIP))
                        {
                            using (var userService = GetUserAuth())
                            {
                                await userService.ResetNumberOfLogonFailed(clientIP);
                            }
                        }
                    }
                    else
                    {
                        // A logged-in caller only gets a confirmation; no session state changes.
                        res.Result = MFAResultType.Succeeded;
                    }
                }
                else
                {
                    res.Result = MFAResultType.InvalidTOTP;
                    if (!IsLoggedIn)
                    {
                        // Only pre-login failures count as login failures; a logged-in caller with
                        // a wrong code just gets InvalidTOTP.
                        await HandleMfaFailedAttempt(clientIP, model.UserName, long.Parse(userId));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(VerifyTOTP)} throws an exception: ", ex);
                res.Result = MFAResultType.Failed;
                res.Message = UnknownError;
            }

            return res;
        }

        /// <summary>
        /// Resolves the user in the same way as VerifyTOTP, but a valid code also turns two-factor
        /// on. On the pre-login path it then completes login too. An invalid code is handled
        /// exactly as in VerifyTOTP.
        /// </summary>
        public async Task<MFAResponseModel> RegisterMFA(MFARequestModel model, string clientIP = null)
        {
            var res = new MFAResponseModel();
            ICacheManager mfaCacheManager = null;
            try
            {
                var userId = "";
                if (IsLoggedIn)
                {
                    userId = LoginService.User.ID.ToString() ?? "";
                }
                else
                {
                    if (string.IsNullOrEmpty(model.UserName)
                        || string.IsNullOrEmpty(model.TempSessionId)
                        || string.IsNullOrEmpty(model.Code)
                    )
                    {
                        res.Result = MFAResultType.Failed;
                        res.Message = MissingParams;
                        LogMissingParams(nameof(RegisterMFA), nameof(model.UserName), nameof(model.TempSessionId), nameof(model.Code));
                        return res;
                    }

                    mfaCacheManager = CacheFactory.GetCacheManager(model.UserName, MFACacheManagerName);
                    userId = mfaCacheManager.GetData(model.TempSessionId)?.ToString() ?? "";

                    if (string.IsNullOrEmpty(userId))
                    {
                        // Unlike VerifyTOTP, a missing temp-session entry here reports Failed, not
                        // Unauthorized.
                        res.Result = MFAResultType.Failed;
                        res.Message = UserNotFound;
                        Log.Error($"{nameof(RegisterMFA)}: The user {model.UserName} was not found with tempSessionId: {model.TempSessionId}");
                        return res;
                    }
                }

                var user = await UserManager.FindByIdAsync(userId);
                if (user == null)
                {
                    res.Result = MFAResultType.Failed;
                    // Returns the literal key "admin_user_not_found", not the AppUserNotFound
                    // constant.
                    res.Message = "admin_user_not_found";
                    return res;
                }

                var verificationCode = model.Code.Replace(" ", string.Empty).Replace("-", string.Empty);
                var is2faTokenValid = await UserManager.VerifyTwoFactorTokenAsync(
                    user, TokenProviderName, verificationCode);

                if (is2faTokenValid)
                {
                    // Captured before SetTwoFactorEnabledAsync, because after that call
                    // TwoFactorEnabled is always true and every registration would be audited as a
                    // reregistration.
                    bool wasAlreadyEnabled = user.TwoFactorEnabled
                        || model.Type == MFARequestType.Reregister; //This lets the system regenerate the authenticator key without removing current MFA code

                    await UserManager.SetTwoFactorEnabledAsync(user, true);

                    if (IsLoggedIn)
                    {
                        res.Result = MFAResultType.Succeeded;
                    }
                    else
                    {
                        AuditMfaAction(long.Parse(userId), user.UserName, "AuditTrail.User.MFA.Login.Valid.1", user.UserName);

                        InitializeUserSession(user, mfaCacheManager, ref res);

                        if (!string.IsNullOrEmpty(clientIP))
                        {
                            using (var userService = GetUserAuth())
                            {
                                await userService.ResetNumberOfLogonFailed(clientIP);
                            }
                        }
                    }

                    // Written on both paths, so a pre-login registration leaves two entries: the
                    // login audit above and this registration audit.
                    var resourceId = wasAlreadyEnabled ? "AuditTrail.User.MFA.Reregistered.1" : "AuditTrail.User.MFA.Registered.1";
                    AuditMfaAction(long.Parse(userId), user.UserName, resourceId, user.UserName);
                }
                else
                {
                    res.Result = MFAResultType.InvalidTOTP;
                    if (!IsLoggedIn)
                    {
                        await HandleMfaFailedAttempt(clientIP, model.UserName, long.Parse(userId));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(RegisterMFA)} throws an exception: ", ex);
                res.Result = MFAResultType.Failed;
                res.Message = UnknownError;
            }

            return res;
        }

        /// <summary>
        /// Works in two modes chosen by UserKeys: with no keys, the caller removes their own
        /// two-factor by proving a current code; with keys, an administrator removes it for the
        /// listed users. LoginService.User is dereferenced without a check, and nothing here
        /// catches exceptions.
        /// </summary>
        public async Task<MFAResponseModel> RemoveMFA(MFARequestModel model)
        {
            var res = new MFAResponseModel();

            var loggedinUser = LoginService.User;

            if (model.UserKeys == null || model.UserKeys.Length == 0)
            {
                // Removing the 2FA of the logged on user
                var verificationCode = model.Code.Replace(" ", string.Empty).Replace("-", string.Empty);
                var user = await UserManager.FindByIdAsync(LoginService.User.ID.ToString() ?? "");
                var appUser = await UserManager.FindByIdAsync(loggedinUser.ID.ToString() ?? "");

                // Two-factor is switched off only when the account exists and the code verifies
                // against it.
                if (appUser != null
                    && await UserManager.VerifyTwoFactorTokenAsync(appUser, TokenProviderName, verificationCode))
                {
                    await UserManager.SetTwoFactorEnabledAsync(appUser, false);
                    AuditMfaAction(loggedinUser.ID, loggedinUser.Name, "AuditTrail.User.MFA.Remove.1", loggedinUser.Name);
                    res.Result = MFAResultType.Succeeded;
                }
                else
                {
                    res.Result = MFAResultType.Failed;
                    // The later assignment wins, so a rejected code always reports InvalidTOTP.
                    res.Result = MFAResultType.InvalidTOTP;
                }

                return res;
            }

            //Request is from the admin to remove the codes of another user
            var products = GetProducts();
            // Privileges are checked against the product named "ISM"; if that product is missing,
            // the request fails before any user is touched.
            var product = products.GetProductByName("ISM");
            if (product == null)
            {
                res.Result = MFAResultType.Failed;
                return res;
            }

            // The "as" cast gives null when the combined privileges are not a Privileges instance,
            // which is reported as Failed.
            var privileges = loggedinUser.GetCombinedPrivileges("DEFAULT", "", product.ID) as Privileges;
            if (privileges == null)
            {
                res.Result = MFAResultType.Failed;
                return res;
            }

            //Removing the MFA of other users requires the manage users privilege
            if (!privileges.GetPrivilege(AdminPrivileges.ManageUsers))
            {
                res.Result = MFAResultType.Unauthorized;
                return res;
            }

            // Keys that match no user, or users without two-factor, are skipped silently, and the
            // result is Succeeded regardless. A key listed twice is handled once, because
            // TwoFactorEnabled is already false on its second pass, so no duplicate audit is
            // written.
            foreach (var userKey in model.UserKeys)
            {
                var appUser = await UserManager.FindByIdAsync(userKey.ToString() ?? "");
                if (appUser != null && appUser.TwoFactorEnabled)
                {
                    await UserManager.SetTwoFactorEnabledAsync(appUser, false);
                    AuditMfaAction(userKey, loggedinUser.Name, "AuditTrail.User.MFA.Remove.1", appUser.UserName);
                }
            }

            res.Result = MFAResultType.Succeeded;
            return res;
        }

        /// <summary>
        /// Requires a valid code from the current key, then turns two-factor off and returns a
        /// freshly generated key and URI. The user is looked up by name here, while the other
        /// methods look users up by id.
        /// </summary>
        public async Task<MFAResponseModel> RegenerateMFAInfo(MFARequestModel model)
        {
            var res = new MFAResponseModel();

            var verificationCode = model.Code.Replace(" ", string.Empty).Replace("-", string.Empty);
            var loginUser = LoginService.User;

            if (loginUser == null)
            {
                res.Result = MFAResultType.Failed;
                return res;
            }

            var appUser = await UserManager.FindByNameAsync(loginUser.Name);
            var isVerified = await UserManager.VerifyTwoFactorTokenAsync(
                appUser, TokenProviderName, verificationCode);

            if (!isVerified)
            {
                res.Result = MFAResultType.InvalidTOTP;
                return res;
            }

            // Two-factor is switched off and audited before the new key is generated.
            await UserManager.SetTwoFactorEnabledAsync(appUser, false);
            AuditMfaAction(loginUser.ID, loginUser.Name, "AuditTrail.User.MFA.Regenerated.1", loginUser.Name);

            var appName = GetStringConfiguration("MFA.AuthenticatorUri");
            var response = await appUser.GenerateNewAuthenticatorKey(UserManager, appName);

            return response;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Process all the bits and pieces associated with login failure for a user account.
        /// </summary>
        private async Task HandleMfaFailedAttempt(string clientIP, string userName, long userKey)
        {
            // Writes two independent audits: a per-account failure when the repository finds the
            // user, and a per-IP failure with the localized consecutive-failure message when an IP
            // is given. Each audit uses its own auth service instance, which is disposed
            // afterwards. Exceptions are logged and swallowed, so a failed audit never changes the
            // InvalidTOTP result.
            try
            {
                VelvovoUsergroup user = null;
                using (var repo = GetUserRepository())
                {
                    user = repo.FindUserById(userKey);
                }

                if (user != null)
                {
                    using (var userService = GetUserAuth())
                    {
                        await userService.LoginFailedAuditAsync(user);
                    }
                }

                if (!string.IsNullOrEmpty(clientIP))
                {
                    using (var userService = GetUserAuth())
                    {
                        string consecutiveLoginFailure = CommonLocalizer["Msg.ConsecutiveLoginFailure"].Value;
                        await userService.LoginFailedAuditAsync(clientIP, userName, consecutiveLoginFailure);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(HandleMfaFailedAttempt)} throws an exception: ", ex);
            }
        }

        /// <summary>
        /// It is called only on the pre-login path, where mfaCacheManager has been set. It expects
        /// the user name entry to be an object[] holding the cache key at index 0 and the value at
        /// index 1.
        /// </summary>
        private void InitializeUserSession(ApplicationUser user, ICacheManager mfaCacheManager, ref MFAResponseModel res)
        {
            object data = null;
            // Scoped by user name with a manager name built from it; for user "u1" the name is
            // "User_Info_u1".
            var userCacheManager = CacheFactory.GetCacheManager(user.UserName, "User_Info_" + user.UserName);

            // Verification passed, so keep the user info from temp session and initialize user session in the User cache manager
            var userInfo = mfaCacheManager.GetData(user.UserName) as object[];

            // Stored without expiry, unlike the distributed-cache session entry below.
            userCacheManager.AddOrUpdatePermanently(userInfo[0] as string, userInfo[1]);

            string sessionId = mfaCacheManager.GetData("SessionId") as string;
            var idleTime = AppSetting.SessionIdleTime;
            // The expiration slides: with SessionIdleTime of 20, the entry expires after 20
            // minutes without access, and every access restarts that window.
            DistributedCacheEntryOptions options = new DistributedCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(idleTime));
            // The session id is stored as both key and value, so its mere presence marks the
            // session as active.
            DistributedCache.SetString(sessionId, sessionId, options);

            data = mfaCacheManager.GetData("ObjectToken");

            // The staged "ObjectToken" becomes the response data, and MfaRegistered is set because
            // a valid code has proven that an authenticator is in use.
            res.Result = MFAResultType.Succeeded;
            res.Data = data;
            res.MfaRegistered = true;

        }

        /// <summary>
        /// Builds an Authentication history entry and passes it to the audit trail service. The
        /// returned task is not awaited, so this catch only covers exceptions thrown before
        /// AuditAsync returns.
        /// </summary>
        private void AuditMfaAction(long userKey, string userName, string resourceId, params string[] args)
        {
            try
            {
                var history = new TrsHistory(userName, userKey, EventType.Authentication, resourceId, args);
                ServiceHelper.AuditTrailService.AuditAsync(history);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(AuditMfaAction)} throws an exception: ", ex);
            }
        }

        private void LogMissingParams(string methodName, params string[] paramArr)
        {
            // Lists every name it receives, not just the missing ones, for example "VerifyTOTP:
            // Missing required parameters: UserName,TempSessionId,Code in the request model."
            Log.Error($"{methodName}: Missing required parameters: {string.Join(',', paramArr)} in the request model.");
        }

        /// <summary>
        /// Reads System.Configuration AppSettings and turns an empty value into null, so callers
        /// see only null or a non-empty string.
        /// </summary>
        private string GetStringConfiguration(string key)
        {
            var strValue = ConfigurationManager.AppSettings[key];

            if (!string.IsNullOrEmpty(strValue))
            {
                return strValue;
            }

            return null;
        }

        #endregion
    }
}
