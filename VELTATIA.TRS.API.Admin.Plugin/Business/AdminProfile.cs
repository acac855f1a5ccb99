/*
 * Manages user accounts and user groups for the admin API: it reads profiles, creates, edits,
 * deletes and restores records, keeps group memberships, checks names, emails and passwords, and
 * stores each user's time zone under the "User Logon" registry. Add and edit write the record
 * first, then the time zone, then hand the member list to SaveListUseGroup. Every change that can
 * use license seats runs as BeforeAction, the database write, AfterAction and then a validity
 * check, and it is undone when the check fails. Profile cache entries are cleared after writes,
 * and membership changes refresh cached user objects and send privilege notifications.
 */
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Admin.Plugin.Resources;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Logic;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Extensions.Configuration;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Properties marked with the Unity dependency attribute are set by the container after
    /// construction, so the constructor cannot use them; every method below relies on them having
    /// been injected.
    /// </summary>
    public class AdminProfile : BaseAdminLogic
    {
        /// <summary>
        /// export to log file.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <value>The get configuration.</value>
        [global::Unity.Dependency]
        public Func<IConfig> GetConfig { get; set; }
        /// <value>The get Idms Credential.</value>
        [global::Unity.Dependency]
        public Func<DmsCredential> GetDmsCredential { get; set; }
        /// <value>The get user.</value>
        [global::Unity.Dependency]
        public Func<TrsUser> GetTrsUser { get; set; }
        /// <summary>
        /// Invoked on each use; UpdateCacheAndNotify calls it twice per user to get the service
        /// that sends the two privilege-change notifications.
        /// </summary>
        [global::Unity.Dependency]
        public Func<NoticationService> _noticationService { get; set; }

        /// <summary>
        /// Backing field for CacheFactory; it stays null until the property is first read while a
        /// GetCacheFactory delegate is present.
        /// </summary>
        private ICacheFactory _cacheFactory;
        [global::Unity.Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        public ICacheFactory CacheFactory
        {
            get
            {
                // Resolves the factory once and reuses it afterwards; with no delegate injected it
                // returns null and tries again on the next read.
                if (_cacheFactory == null && GetCacheFactory != null)
                {
                    _cacheFactory = GetCacheFactory();
                }
                return _cacheFactory;
            }
        }


        /// <summary>
        /// Registry name for domains and per-user logon data; every registry access in this class
        /// opens it through CreateRegistry.
        /// </summary>
        private const string UserLogonFactoryKey = "User Logon";
        /// <summary>
        /// Value name under a user's registry key that holds the time zone string.
        /// </summary>
        private const string TimeZone = "Time Zone";
        /// <summary>
        /// Relative file name; IsCommonPassword resolves it against the application base directory.
        /// </summary>
        private const string COMMON_PASSWORD_FILE = "common_passwords.csv";
        /// <summary>
        /// Value name under a user's registry key; it is reset to 0 when a user is reactivated.
        /// </summary>
        private const string LogonFailedKey = "LogonFailed";
        /// <summary>
        /// Full product-name set passed to IsValidActionProduct; GetListProduct maps plugin codes
        /// to these same strings, so both spellings must match exactly.
        /// </summary>
        private List<string> listDefautProduct = new List<string>() { "eCTDXPress", "VELVOVOPublisher", "Viewer", "Validation", "RPS", "VLM" };
        private readonly Microsoft.Extensions.Localization.IStringLocalizer _localizer;
        private readonly TrsUser _user;

        public AdminProfile(IStringLocalizerFactory factory, TrsUser user)
        {
            // The localizer is bound to AdminPluginResource, so keys such as
            // "AdminPlugin.License.Invalid" resolve against that resource.
            var type = typeof(AdminPluginResource);
            _localizer = factory.Create(type);
            _user = user;
        }

        /// <summary>
        /// Gets the time zone.
        /// </summary>
        /// <returns>The time zone.</returns>
        public async Task<ArrayList> GetTimeZone()
        {
            // Converts every system time zone through one shared TimeZoneModel; the work is
            // synchronous and only wrapped in a completed task.
            ReadOnlyCollection<TimeZoneInfo> timeZoneCollection = TimeZoneInfo.GetSystemTimeZones();
            if (timeZoneCollection == null)
            {
                return null;
            }
            ArrayList timeZones = new ArrayList();
            var timeZoneModel = new TimeZoneModel();
            foreach (TimeZoneInfo timeZoneInfo in timeZoneCollection)
            {
                timeZones.Add(timeZoneModel.Data2Model(timeZoneInfo));
            }
            return await Task.FromResult(timeZones);
        }
        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <returns>The domain.</returns>
        public async Task<string[]> GetDomain()
        {
            // Each subkey name under Domains in the logon registry is one configured domain; the
            // names are returned as they are stored.
            return await Task.FromResult(this.GetRegistryFactory().CreateRegistry(UserLogonFactoryKey).Domains.GetSubKeyNames());
        }
        /// <summary>
        /// Gets the user group profile.
        /// </summary>
        /// <returns>The user group profile.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="userKey">User key.</param>
        /// <param name="isDeleted">Is deleted.</param>
        public async Task<ArrayList> GetUserGroupProfile(long adminType, long userKey, bool isDeleted)
        {
            // Always returns a list of exactly one UserAndGroupModel: user fields when adminType
            // is the user type, otherwise group fields.
            ArrayList profile = new ArrayList();
            if (adminType == (int)UserGroupType.User)
            {
                // isDeleted picks the deleted-user lookup, so deleted accounts can still be
                // displayed.
                IUser user = isDeleted ? VELVOVOUser.GetDeletedUser(userKey) : VELVOVOUser.GetUser(userKey, true);
                // is admin group
                bool isAdmin = (this.AllowModifyUserGroup());

                // is current user or admin group
                bool userEnable = false;
                // Enable is true when the caller may modify users and groups or is viewing their
                // own account.
                if (isAdmin || user.Name == this.ServiceHelper.LoginService.User.Name)
                {
                    userEnable = true;
                }

                // has password
                bool isPassWord;
                // Any failure while reading the stored password, including a missing password
                // object, becomes false, so MD5Value only reports whether an encrypted password
                // exists.
                try
                {
                    isPassWord = !string.IsNullOrEmpty(user.Password.EncryptValue);
                }
                catch
                {
                    isPassWord = false;
                }

                // The user's key is created when missing so the time zone read never works on a
                // null key; a freshly created key gives a null TimeZone.
                IRegistry registry = this.GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
                IRegistryKey userTZ = registry.Users.OpenSubKey(user.DataModel.UserName, false);
                if (userTZ == null)
                {
                    userTZ = registry.Users.CreateSubKey(user.DataModel.UserName);
                }

                // IsActivated is sent as the negation of the stored flag, so true in the model
                // means the account is inactive; AddUserGroup and EditUserGroup negate it back on
                // the way in.
                profile.Add(new UserAndGroupModel
                {
                    UserName = user.DataModel.UserName,
                    FirstName = user.DataModel.FirstName,
                    MiddleInitial = user.DataModel.MiddleInitial,
                    LastName = user.DataModel.LastName,
                    Email = user.DataModel.Email,
                    Description = user.Description,
                    UserCategory = user.DataModel.UserCategory,
                    Privilege = isAdmin,
                    Enable = userEnable,
                    PasswordNeverExpires = user.PasswordNeverExpires,
                    ForceChangePassword = user.ForceChangePassword,
                    IsActivated = !user.IsActivated,
                    MD5Value = isPassWord,
                    CountPassword = user.Passwords.Count,
                    TimeZone = userTZ.GetValue(TimeZone)?.ToString(),
                    Domain = user.Domain,
                    SsoProfile = user.DataModel.SsoProfile,
                    FederatedUser = user.DataModel.FederatedUser,
                    IsSystem = user.IsSystem
                });
            }
            else
            {
                // A group profile carries only its name, description, inverted activation, system
                // flag and MFA requirement.
                UserGroup userGroup = this.GetUserGroupService().GetUserGroup(userKey);
                profile.Add(new UserAndGroupModel
                {
                    UserName = userGroup.DataModel.UserName,
                    Description = userGroup.Description,
                    IsActivated = !userGroup.IsActivated,
                    IsSystem = userGroup.IsSystem,
                    MFARequired = userGroup.MFARequired,
                });
            }

            return await Task.FromResult(profile);
        }

        /// <summary>
        /// Adds the user group.
        /// </summary>
        /// <returns>The user group.</returns>
        /// <param name="userProfile">User profile.</param>
        public async Task<ResultApi> AddUserGroup(UserAndGroupModel userProfile)
        {
            int isSuccess;
            // Type 1 creates a user; any other value creates a group. Type and UserCategory are
            // nullable and read with .Value, so a missing value throws InvalidOperationException.
            if (userProfile.Type.Value == 1)
            {
                TrsUser newTrsUser = this.CreateTrsUser();
                newTrsUser.DataModel.IsSystem = 0;
                // Category 3 becomes a content publisher whose password never expires; LDAP users
                // need a free SSO license slot and never expire either; every other category
                // becomes a local user with the requested expiry setting.
                if (userProfile.UserCategory.Value == 3)
                {
                    newTrsUser.UserType = UserType.ContentPublisher;
                    newTrsUser.PasswordNeverExpires = true;
                }
                else if (userProfile.UserCategory.Value == (int)UserType.LDAP)
                {
                    // The license check runs before anything is created, so a refusal leaves no
                    // partial record.
                    if (!CreateGarvanexLicenseService().CanAddNewSsoUser())
                    {
                        return await Task.FromResult(new ResultApi
                        {
                            Status = "Warning",
                            Message = _localizer["AdminPlugin.License.Invalid"],
                            Result = false,
                            Code = 200
                        });
                    }
                    newTrsUser.UserType = UserType.LDAP;
                    newTrsUser.PasswordNeverExpires = true;
                    newTrsUser.SsoProfile = userProfile.SsoProfile;
                    newTrsUser.FederatedUser = userProfile.FederatedUser;
                }
                else
                {
                    newTrsUser.UserType = UserType.Trs;
                    newTrsUser.PasswordNeverExpires = userProfile.PasswordNeverExpires;
                }

                newTrsUser.Name = userProfile.UserName;
                newTrsUser.Description = userProfile.Description;
                newTrsUser.DataModel.FirstName = userProfile.FirstName;
                newTrsUser.DataModel.MiddleInitial = userProfile.MiddleInitial;
                newTrsUser.DataModel.LastName = userProfile.LastName;
                newTrsUser.DataModel.Email = userProfile.Email;
                newTrsUser.ForceChangePassword = userProfile.ForceChangePassword;
                newTrsUser.IsActivated = !userProfile.IsActivated;
                newTrsUser.Domain = userProfile.Domain;
                // SSO profile and federated user are copied for every category here, not only for
                // LDAP users.
                newTrsUser.SsoProfile = userProfile.SsoProfile;
                newTrsUser.FederatedUser = userProfile.FederatedUser;

                // Only local users get a password, encoded with DesEncode keyed by the user name;
                // publisher and LDAP users are stored without one.
                if (newTrsUser.UserType == UserType.Trs)
                {
                    newTrsUser.ChangePassword(new DesEncode(userProfile.Password, false, newTrsUser.Name));
                }

                // In multi-tenancy mode an email already owned by another user blocks creation; it
                // is checked before InsertDb, so nothing is written.
                if (AppSetting.MultiTenancyMode && VELVOVOUser.GetUserByEmail(newTrsUser.DataModel.Email) != null)
                {
                    return await Task.FromResult(new ResultApi
                    {
                        Status = "Error",
                        Message = "Email is exist",
                        Result = false,
                        Code = 200
                    });
                }
                // An insert failure comes back as an Error result carrying the exception text; the
                // cache clear runs only after a successful insert, and the time zone and
                // memberships are then not saved.
                try
                {
                    newTrsUser.InsertDb();
                    ClearCacheUserProfile(userProfile.UserName);
                }
                catch (Exception ex)
                {
                    return await Task.FromResult(new ResultApi
                    {
                        Status = "Error",
                        Message = ex.Message,
                        Result = false,
                        Code = 200
                    });

                }

                // Saved without an IUser, so the first time zone of a new user is stored without
                // an audit entry.
                SaveTimeZone(userProfile.UserName, userProfile.TimeZone);

            }
            else
            {
                // The group branch has no try block, so an InsertDb exception propagates to the
                // caller.
                UserGroup usergroups = this.GetUserGroupService().CreateUserGroup1Parameter(false);
                usergroups.Name = userProfile.UserName;
                usergroups.Description = userProfile.Description;
                usergroups.IsActivated = !userProfile.IsActivated;
                usergroups.MFARequired = userProfile.MFARequired;
                usergroups.InsertDb();
            }

            //Save List UserGroup

            isSuccess = SaveListUseGroup(userProfile.UserName, 0, userProfile.Type, userProfile.Member, true);

            // Status is always "Success" at this point; a membership failure (SaveListUseGroup
            // returns -1 after its license check) shows only as Result false with the group error
            // message, while 0 (no member list) and 1 both count as success. Memberships are saved
            // with isAdd true, so the new record is found by its name.
            return await Task.FromResult(new ResultApi
            {
                Status = "Success",
                Message = isSuccess == -1 ? _localizer["AdminPlugin.Add.Group.Error"] : "",
                Result = isSuccess != -1 ? true : false,
                Code = 200
            });
        }
        /// <summary>
        /// Edits the user group.
        /// </summary>
        /// <returns>The user group.</returns>
        /// <param name="userProfile">User profile.</param>
        public async Task<ResultApi> EditUserGroup(UserAndGroupModel userProfile)
        {
            ResultApi result = new ResultApi();
            List<string> listProduct = new List<string>();
            // Installed product plugins are mapped to product names once for both branches; any
            // failure leaves an empty list, which later selects the product-independent license
            // check.
            try
            {
                List<string> listProductPlugin = ProductPluginService.ListProductPlugin;
                listProduct = GetListProduct(listProductPlugin);
            }
            catch
            {
                listProduct = new List<string>();
            }
            if (userProfile.Type.Value == 1)
            {
                IUser user = VELVOVOUser.GetUser(userProfile.UserKey, true);

                if (user == null)
                {
                    return new ResultApi
                    {
                        Status = "Error",
                        Message = _localizer["AdminPlugin.User.Not.Exist"],
                        Result = false,
                        Code = 200
                    };
                }
                // Old and new activation and type are captured before the user changes; the
                // model's IsActivated is negated to get the stored meaning.
                bool oldIsActivated = user.IsActivated;
                bool isActivated = !userProfile.IsActivated;

                int oldUserType = (int)user.UserType;
                int userType = userProfile.UserCategory.Value;
                // Activation and type are applied right away, so the final UpdateDb persists them
                // even when the license branch below is skipped.
                user.IsActivated = !userProfile.IsActivated;
                user.UserType = (UserType)userProfile.UserCategory.Value;
                // && binds tighter than ||, so the license path runs when the user turns from
                // inactive to active, or when the type changes to LDAP. Example: stored inactive
                // and model IsActivated false give isActivated true, a change to active, so the
                // seats are rechecked.
                if (isActivated != oldIsActivated && isActivated || (oldUserType != userType && userType == (int)UserType.LDAP))
                {
                    user.IsActivated = isActivated;
                    user.UserType = (UserType)userType;
                    ICSCLicense garvanexLicense = CreateGarvanexLicenseService();
                    // The change is written between BeforeAction and AfterAction so the license
                    // service sees the new state; validity is judged only afterwards, and on
                    // failure the old activation and type are restored and written again before a
                    // Warning is returned.
                    garvanexLicense.BeforeAction();
                    user.UpdateDb();
                    garvanexLicense.AfterAction();
                    bool bolValid = false;
                    // With known products the check runs per product against the default name
                    // list; with none, the general IsValidAction is used.
                    if(listProduct.Count > 0)
                    {
                        bolValid = garvanexLicense.IsValidActionProduct(listDefautProduct,listProduct);
                    }
                    else
                    {
                        bolValid = garvanexLicense.IsValidAction();
                    }
                    if (!bolValid)
                    {
                        user.IsActivated = oldIsActivated;
                        user.UserType = (UserType)oldUserType;
                        user.UpdateDb();
                        return await Task.FromResult(new ResultApi
                        {
                            Status = "Warning",
                            Message = _localizer["AdminPlugin.License.Invalid"],
                            Result = false,
                            Code = 200
                        });
                    }
                }

                // Each changed name, email or description field is copied onto the user and
                // audited with its old and new value; nothing is persisted until the UpdateDb
                // further down.
                string oldValue;
                if (user.DataModel.FirstName != userProfile.FirstName)
                {
                    oldValue = user.DataModel.FirstName;
                    user.DataModel.FirstName = userProfile.FirstName;
                    SaveAuditTrail(oldValue, userProfile.FirstName, "First Name", user);
                }

                if (user.DataModel.MiddleInitial != userProfile.MiddleInitial)
                {
                    oldValue = user.DataModel.MiddleInitial;
                    user.DataModel.MiddleInitial = userProfile.MiddleInitial;
                    SaveAuditTrail(oldValue, userProfile.MiddleInitial, "Middle Initial", user);
                }
                if (user.DataModel.LastName != userProfile.LastName)
                {
                    oldValue = user.DataModel.LastName;
                    user.DataModel.LastName = userProfile.LastName;
                    SaveAuditTrail(oldValue, userProfile.LastName, "Last Name", user);
                }
                if (user.DataModel.Email != userProfile.Email)
                {
                    // In multi-tenancy mode a taken email returns before the main UpdateDb,
                    // although activation and type changes made in the license branch above have
                    // already been written.
                    if (AppSetting.MultiTenancyMode && VELVOVOUser.GetUserByEmail(userProfile.Email) != null)
                    {
                        return await Task.FromResult(new ResultApi
                        {
                            Status = "Error",
                            Message = "Email is exist",
                            Result = false,
                            Code = 200
                        });
                    }
                    oldValue = user.DataModel.Email;
                    user.DataModel.Email = userProfile.Email;
                    SaveAuditTrail(oldValue, userProfile.Email, "Email", user);
                }

                if (user.Description != userProfile.Description)
                {
                    oldValue = user.DataModel.Description;
                    user.Description = userProfile.Description;
                    SaveAuditTrail(oldValue, userProfile.Description, "Description", user);
                }
                // user.UserType was already set from the model, so the comparison uses the saved
                // oldUserType to detect a change.
                if (oldUserType != userProfile.UserCategory.Value)
                {
                    oldValue = ((UserType)oldUserType).ToString();
                    user.UserType = (UserType)userProfile.UserCategory.Value;
                    SaveAuditTrail(oldValue, userProfile.UserCategory.ToString(), "User Type", user);
                }
                // Domain is kept only for content publishers and cleared otherwise; the SSO fields
                // below are kept only for LDAP users and set empty otherwise.
                if (user.UserType == UserType.ContentPublisher)
                {
                    user.Domain = userProfile.Domain;
                }
                else
                {
                    user.Domain = "";
                }

                if (userProfile.UserCategory.Value == (int)UserType.LDAP)
                {
                    user.SsoProfile = userProfile.SsoProfile;
                    user.FederatedUser = userProfile.FederatedUser;
                }
                else
                {
                    user.SsoProfile = string.Empty;
                    user.FederatedUser = string.Empty;
                }

                if (user.PasswordNeverExpires != userProfile.PasswordNeverExpires)
                {
                    oldValue = user.PasswordNeverExpires.ToString();
                    user.PasswordNeverExpires = userProfile.PasswordNeverExpires;
                    SaveAuditTrail(oldValue, userProfile.PasswordNeverExpires.ToString(), "Password Never Expires", user);
                }

                if (user.ForceChangePassword != userProfile.ForceChangePassword)
                {
                    oldValue = user.ForceChangePassword.ToString();
                    user.ForceChangePassword = userProfile.ForceChangePassword;
                    SaveAuditTrail(oldValue, userProfile.ForceChangePassword.ToString(), "Must Change Password when next logon", user);
                }

                // Activation changes get their own audit entry; on reactivation the failed-logon
                // counter in the user's registry key is reset to 0 and saved, but only when the
                // key already exists.
                if (isActivated != oldIsActivated)
                {
                    if (!user.IsActivated)
                    {
                        this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.ID, 7, "AuditTrail.User.Deactivated", new string[] { user.Name, "is deactivated" }));
                    }
                    else
                    {
                        this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.ID, 7, "AuditTrail.User.Activated", new string[] { user.Name, "is activated" }));
                        IRegistry registry = this.GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
                        IRegistryKey userTZ = registry.Users.OpenSubKey(user.DataModel.UserName, false);
                        if (userTZ != null)
                        {
                            userTZ.SetValue(LogonFailedKey, 0);
                            registry.Save();
                        }
                    }
                }
                // One write persists all the field changes made above.
                user.UpdateDb();

                // A new password is applied only to users that are neither content publishers nor
                // LDAP, and only when the model's password is not empty; it is saved with a second
                // UpdateDb and audited. When the edited account is the caller's own and a DMS
                // credential is injected, that credential's cache is updated with the changed
                // user.
                if (user.UserType != UserType.ContentPublisher && user.UserType != UserType.LDAP && userProfile.Password != string.Empty)
                {
                    user.ChangePassword(new DesEncode(userProfile.Password, false, user.Name));
                    user.UpdateDb();
                    this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.ID, 7, "AuditTrail.User.PasswordChanged.1", new string[] { user.Name }));
                    if (this.GetDmsCredential() != null && this.ServiceHelper.LoginService.User.ID == userProfile.UserKey)
                    {
                        this.GetDmsCredential().UpdateCacheAfterMapping(user, null);
                    }
                }
                // Cached SSO profile and Windows-user flags are dropped before memberships are
                // saved; the time zone is saved after the result is built and is audited against
                // the user when it changes.
                ClearCacheUserProfile(userProfile.UserName);
                var isSuccess = SaveListUseGroup(null, userProfile.UserKey, userProfile.Type, userProfile.Member);
                result = new ResultApi
                {
                    Status = "Success",
                    Message = isSuccess == -1 ? _localizer["AdminPlugin.Add.Group.Error"] : "",
                    Result = isSuccess != -1 ? true : false,
                    Code = 200
                };
                SaveTimeZone(user.DataModel.UserName, userProfile.TimeZone, user);
            }
            else
            {
                UserGroup userGroup = this.GetUserGroupService().GetUserGroup(userProfile.UserKey);

                // A missing group returns an Error before any change or audit entry is made.
                if (userGroup == null)
                {
                    return await Task.FromResult(new ResultApi
                    {
                        Status = "Error",
                        Message = _localizer["AdminPlugin.Group.Not.Exist"],
                        Result = false,
                        Code = 200
                    });
                }
                if (userGroup.Description != userProfile.Description)
                {
                    userGroup.Description = userProfile.Description;
                    this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(userGroup.ID, 7, "AuditTrail.Group.Modified.2", new string[] { this.ServiceHelper.LoginService.User.Name, userGroup.Name }));
                }
                // The MFA requirement can change only on non-system groups; for system groups the
                // stored value is silently kept.
                if (!userGroup.IsSystem && userGroup.MFARequired != userProfile.MFARequired)
                {
                    userGroup.MFARequired = userProfile.MFARequired;
                }

                bool oldIsActivated = userGroup.IsActivated;
                bool isActivated = !userProfile.IsActivated;

                // Reactivating a group reruns the license check around a write, as for users. The
                // description and MFA changes set above are already on the object, so both this
                // write and the rollback write carry them; only activation is reverted on failure.
                if (isActivated != oldIsActivated && isActivated)
                {                    
                    userGroup.IsActivated = isActivated;
                    ICSCLicense garvanexLicense = CreateGarvanexLicenseService();
                    garvanexLicense.BeforeAction();
                    userGroup.UpdateDb(); 
                    garvanexLicense.AfterAction();
                    bool bolValid = false;
                    if (listProduct.Count > 0)
                    {
                        bolValid = garvanexLicense.IsValidActionProduct(listDefautProduct, listProduct);
                    }
                    else
                    {
                        bolValid = garvanexLicense.IsValidAction();
                    }

                    if (!bolValid)
                    {
                        userGroup.IsActivated = oldIsActivated;
                        userGroup.UpdateDb();
                        return await Task.FromResult(new ResultApi
                        {
                            Status = "Warning",
                            Message = _localizer["AdminPlugin.Add.Group.Error"],
                            Result = false,
                            Code = 200
                        });
                    }
                }

                // Audit entries name the acting administrator and the group; the closing UpdateDb
                // persists every group change.
                if (isActivated != oldIsActivated)
                {
                    userGroup.IsActivated = isActivated;
                    if (isActivated)
                    {
                        this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(userGroup.ID, 7, "AuditTrail.Group.Activated.2", new string[] { this.ServiceHelper.LoginService.User.Name, userGroup.Name }));
                    }
                    else
                    {
                        this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(userGroup.ID, 7, "AuditTrail.Group.Deactivated.2", new string[] { this.ServiceHelper.LoginService.User.Name, userGroup.Name }));
                    }
                }

                userGroup.UpdateDb();

                var isSuccess = SaveListUseGroup(null, userProfile.UserKey, userProfile.Type, userProfile.Member);

                result = new ResultApi
                {
                    Status = "Success",
                    Message = isSuccess == -1 ? _localizer["AdminPlugin.Add.Group.Error"] : "",
                    Result = isSuccess != -1 ? true : false,
                    Code = 200
                };
            }
            return await Task.FromResult(result);
        }

        public void SaveAuditTrail(string oldValue, string newValue, string name, IUser user)
        {
            // Empty values are recorded as "None"; null values pass through unchanged. One entry
            // holds the field label, old value, new value and user name.
            string tmpOldValue = oldValue == String.Empty ? "None" : oldValue;
            string tmpNewValue = newValue == String.Empty ? "None" : newValue;
            this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.ID, 7, "AuditTrail.User.Modified.4", new string[] { name, tmpOldValue, tmpNewValue, user.Name }));
        }
        /// <summary>
        /// Deletes the user group.
        /// </summary>
        /// <returns>The user group.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="listKeys">List keys.</param>
        public async Task<bool> DeleteUserGroup(long adminType, ArrayList listKeys)
        {
            // Keys are unboxed as long, so an ArrayList holding boxed int values throws
            // InvalidCastException. Each deletion stands alone: a failure partway leaves earlier
            // keys deleted. Users get their profile cache cleared; groups have no cache step.
            if (adminType == (int)UserGroupType.User)
            {
                foreach (long key in listKeys)
                {
                    IUser user = VELVOVOUser.GetUser(key, true);
                    user.DeleteDb();
                    ClearCacheUserProfile(user.DataModel.UserName);
                }
            }
            else
            {
                foreach (long key in listKeys)
                {
                    this.GetUserGroupService().GetUserGroup(key).DeleteDb();
                }
            }
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Ises the user deleted.
        /// </summary>
        /// <returns>The user deleted.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="userName">User name.</param>
        public async Task<Object> IsUserDeleted(long adminType, string userName)
        {
            // Result is true only for the user type when a deleted user with the trimmed name
            // exists; groups always report false.
            Object isDelete = new { result = false, message = "" };
            string tmpUserName = userName.Trim();
            if (adminType == (int)UserGroupType.User && VELVOVOUser.GetDeletedUser(tmpUserName) != null)
            {
                isDelete = new { result = true, message = "deleted" };
            }
            return await Task.FromResult(isDelete);
        }
        /// <summary>
        /// Restores the user.
        /// </summary>
        /// <returns>The user.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="userName">User name.</param>
        public async Task<Object> RestoreUser(long adminType, string userName)
        {
            Object restored = new { result = false, message = "" };
            string tmpUserName = userName.Trim();
            if (adminType == (int)UserGroupType.User)
            {
                try
                {
                    var deletedUser = VELVOVOUser.GetUser(tmpUserName, true);
                    // A deleted LDAP user needs a free SSO slot; the refusal returns a ResultApi
                    // rather than the anonymous result/message shape, so callers must handle both.
                    if (deletedUser != null && deletedUser.UserType == UserType.LDAP && !CreateGarvanexLicenseService().CanAddNewSsoUser())
                    {
                        return await Task.FromResult(new ResultApi
                        {
                            Status = "Error",
                            Message = _localizer["AdminPlugin.License.Invalid"],
                            Result = false,
                            Code = 200
                        });
                    }
                    VELVOVOUser.RestoreUser(tmpUserName);
                    restored = new { result = true, message = "restored" };
                }
                catch (Exception e)
                {
                    // With error logging enabled the exception is logged and "declined" is
                    // returned; with it disabled the exception is rethrown.
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("RestoreUser threw exception: ", e);
                        restored = new { result = false, message = "declined" };
                        return await Task.FromResult(restored);
                    }

                    throw;
                }
            }

            return await Task.FromResult(restored);
        }
        /// <summary>
        /// Checks the user group exist.
        /// </summary>
        /// <returns>The user group exist.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="userName">User name.</param>
        public async Task<Object> CheckUserGroupExist(long adminType, string userName)
        {
            // A true result means the name cannot be used: for users when it already exists; for
            // groups when it fails either name check ("invalid") or belongs to an existing group
            // ("exist").
            Object exist = new { result = false, message = "" };
            string tmpUserName = userName.Trim();
            TrsUser newTrsUser = this.GetTrsUser();
            if (adminType == (int)UserGroupType.User)
            {
                if (VELVOVOUser.GetUser(tmpUserName, true) != null)
                {
                    exist = new { result = true, message = "exist" };
                }
            }
            else
            {
                if (!VELVOVOUser.IsValid(tmpUserName) || !newTrsUser.IsValidName(tmpUserName))
                {
                    exist = new { result = true, message = "invalid" };
                    return await Task.FromResult(exist);
                }
                if (this.GetUserGroupService().GetUserGroup(tmpUserName) != null)
                {
                    exist = new { result = true, message = "exist" };
                }
            }
            return await Task.FromResult(exist);
        }
        /// <summary>
        /// Checks the email exist.
        /// </summary>
        /// <returns>The email exist.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="email">Email.</param>
        public async Task<Object> CheckEmailExist(long adminType, string[] email)
        {
            Object invalid = new { result = false, message = "" };
            try
            {
                string tmpEmail = email[0].Trim();
                string emailId = email[1];
                // An invalid address returns "invalid" before any lookup, for both users and
                // groups.
                if (!VELVOVOUser.IsEmailValid(tmpEmail))
                {
                    invalid = new { result = true, message = "invalid" };
                    return await Task.FromResult(invalid);
                }
                if (adminType == (int)UserGroupType.User)
                {
                    IUser user = VELVOVOUser.GetUserByEmail(tmpEmail);
                    if (user != null)
                    {
                        if (emailId == null)
                        {
                            invalid = new { result = true, message = "exist" };
                        }
                        else
                        {
                            if (long.Parse(emailId) != user.ID)
                            {
                                invalid = new { result = true, message = "exist" };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckEmailExist threw exception: ", ex);
                // An exception whose message contains "more than one element" is read as the
                // address belonging to several users and reported as "exist"; any other exception,
                // including a non-numeric id from long.Parse, is logged and rethrown.
                if (ex.Message.ToString().Contains("more than one element"))
                {
                    invalid = new { result = true, message = "exist" };
                    return await Task.FromResult(invalid);
                }

                throw;
            }
            return await Task.FromResult(invalid);
        }
        /// <summary>
        /// Loads the user group.
        /// </summary>
        /// <param name="adminType">Admin type.</param>
        /// <param name="userKey">User key.</param>
        public async Task<ArrayList> LoadListUserGroup(long adminType, long userKey)
        {
            // The Hashtable is used as a set of IDs related to the record; values are null and
            // only the keys are tested.
            Hashtable hashtable = new Hashtable();
            ArrayList ls = new ArrayList();
            bool disable = false;
            bool isSystem = false;
            if (adminType == (int)UserGroupType.User)
            {
                // userKey 0 means a new record, so no row is marked as a member.
                if (userKey != 0)
                {
                    IUser user = VELVOVOUser.GetUser(userKey, true);
                    isSystem = user.IsSystem;
                    foreach (IGroup ug in user.GetRelations(false))
                    {
                        hashtable[ug.ID] = null;
                    }
                }
                // Only activated groups are listed; when the edited user is a system user, every
                // row is disabled.
                foreach (UserGroup userGroup in this.GetUserGroupService().GetUserGroups())
                {
                    disable = false;
                    if (userGroup.IsActivated)
                    {
                        if (isSystem)
                        {
                            disable = true;
                        }
                        if (hashtable.ContainsKey(userGroup.ID))
                        {
                            ls.Add(new { userName = userGroup.DataModel.UserName, member = true, disable = disable });
                        }
                        else
                        {
                            ls.Add(new { userName = userGroup.DataModel.UserName, member = false, disable = disable });
                        }
                    }
                }
            }
            else
            {
                if (userKey != 0)
                {
                    foreach (IUser user in this.GetUserGroupService().GetUserGroup(userKey).GetRelations(false))
                    {
                        hashtable[user.ID] = null;
                    }
                }
                // Only activated users are listed, and each system user's row is disabled. Every
                // returned IUser is cast to TrsUser, so any other implementation throws
                // InvalidCastException.
                foreach (IUser user in VELVOVOUser.GetUsers(false))
                {
                    TrsUser tmpUser = (TrsUser)user;
                    disable = false;
                    if (tmpUser.IsActivated)
                    {
                        if (tmpUser.IsSystem)
                        {
                            disable = true;
                        }
                        if (hashtable.ContainsKey(tmpUser.ID))
                        {
                            ls.Add(new { userName = tmpUser.DataModel.UserName, member = true, disable = disable });
                        }
                        else
                        {
                            ls.Add(new { userName = tmpUser.DataModel.UserName, member = false, disable = disable });
                        }
                    }
                }
            }
            return await Task.FromResult(ls);
        }
        /// <summary>
        /// Saves the list user group.
        /// </summary>
        private int SaveListUseGroup(string userName, long userkey, int? type, MemberModel[] member, bool isAdd = false)
        {
            // Returns 0 when member is null, -1 when the license check fails after rollback, and 1
            // once all notifications finish.
            List<Task> tasks = new List<Task>();
            if (member == null || member.Length < 0)
            {
                return 0;
            }
            List<string> listProduct = new List<string>();
            try
            {
                List<string> listProductPlugin = ProductPluginService.ListProductPlugin;
                listProduct = GetListProduct(listProductPlugin);
            }
            catch
            {
                listProduct = new List<string>();
            }
            // Holds only the relations added in this call, so a license failure removes those
            // again; relations removed in the loop stay removed.
            ArrayList addGroup = new ArrayList();
            if (type.Value == (int)PackageObjectType.User)
            {
                // When isAdd is true the record is looked up by name, because a newly inserted
                // record's key is not passed in; edits use the key.
                IUser user = isAdd ? VELVOVOUser.GetUser(userName, false) : VELVOVOUser.GetUser(userkey, true);
                if (user != null)
                {
                    ICSCLicense garvanexLicense = CreateGarvanexLicenseService();
                    garvanexLicense.BeforeAction();
                    // Each member entry pairs a group key with true to add the relation or false
                    // to remove it.
                    foreach (MemberModel mem in member)
                    {
                        UserGroup userGroup = this.GetUserGroupService().GetUserGroup(mem.Key);
                        if (mem.Value)
                        {
                            addGroup.Add(userGroup);
                            user.AddRelation(userGroup);
                        }
                        else
                        {
                            user.RemoveRelation(userGroup);
                        }
                    }
                    garvanexLicense.AfterAction();
                    bool bolValid= false;
                    if (listProduct.Count > 0)
                    {
                        bolValid = garvanexLicense.IsValidActionProduct(listDefautProduct, listProduct);
                    }
                    else
                    {
                        bolValid = garvanexLicense.IsValidAction();
                    }
                    if (!bolValid)
                    {
                        foreach (IGroup tmp in addGroup)
                        {
                            user.RemoveRelation(tmp);
                        }
                        return -1;
                    }
                    // For a user, cache refresh and notifications start only after the license
                    // check passes; in the group branch they start per member inside the loop,
                    // before the check.
                    tasks.AddRange(UpdateCacheAndNotify(user.ID));
                }
            }
            else
            {
                UserGroup usergroup = isAdd ? this.GetUserGroupService().GetUserGroup(userName) : this.GetUserGroupService().GetUserGroup(userkey);
                if (usergroup != null)
                {
                    ICSCLicense garvanexLicense = CreateGarvanexLicenseService();
                    garvanexLicense.BeforeAction();
                    foreach (MemberModel mem in member)
                    {
                        IUser user = VELVOVOUser.GetUser(mem.Key, false);
                        if (mem.Value)
                        {
                            addGroup.Add(user);
                            usergroup.AddRelation(user);
                        }
                        else
                        {
                            usergroup.RemoveRelation(user);
                        }
                        tasks.AddRange(UpdateCacheAndNotify(user.ID));
                    }
                    garvanexLicense.AfterAction();
                    bool bolValid= false;
                    if (listProduct.Count > 0)
                    {
                        bolValid = garvanexLicense.IsValidActionProduct(listDefautProduct, listProduct);
                    }
                    else
                    {
                        bolValid = garvanexLicense.IsValidAction();
                    }
                    if (!bolValid)
                    {
                        foreach (IUser tmp in addGroup)
                        {
                            usergroup.RemoveRelation(tmp);
                        }
                        return -1;
                    }
                }
            }
            // Blocks until every notification task completes; a failure in any of them surfaces
            // here as an AggregateException.
            Task.WaitAll(tasks.ToArray());
            return 1;
        }

        public List<string> GetListProduct(List<string> listProductPlugin)
        {
            List<string> listProductOld = new List<string>();
            try
            {
                // Maps plugin codes to the names used in listDefautProduct and skips unknown
                // codes, keeping input order. Example: one known code, one unknown code and
                // another known code yield two names. A null list makes the foreach throw, which
                // is caught and returns an empty list.
                foreach (var product in listProductPlugin)
                {
                    if (product == "ectd")
                    {
                        listProductOld.Add("eCTDXPress");
                    }
                    else if(product == "nees")
                    {
                        listProductOld.Add("VELVOVOPublisher");
                    }
                    else if(product == "viewer")
                    {
                        listProductOld.Add("Viewer");
                    }
                    else if(product == "val")
                    {
                        listProductOld.Add("Validation");
                    }
                    else if (product == "vlm")
                    {
                        listProductOld.Add("VLM");
                    }
                    else if (product == "rps")
                    {
                        listProductOld.Add("RPS");
                    }
                }
            }
            catch
            {
                return listProductOld = new List<string>();
            }
            return listProductOld;
        }
        private List<Task> UpdateCacheAndNotify(long secuObjKey)
        {
            List<Task> tasks = new List<Task>();
            // Reloads the user and opens its per-user cache named User_Info_ followed by the user
            // name, then looks for the cached IUser with the same ID.
            IUser user = VELVOVOUser.GetUser(secuObjKey, true);
            var cachemanager = this.GetCacheFactory().GetCacheManager(user.Name, $"User_Info_{user.Name}");
            // FirstOrDefault over key/value pairs yields a default pair with a null key when
            // nothing matches, so uncached users get neither an update nor notifications.
            var userKey = cachemanager.GetCaches<IUser>().FirstOrDefault(user => user.Value.ID == secuObjKey).Key;
            if (!string.IsNullOrEmpty(userKey))
            {
                if (cachemanager != null)
                {
                    // The cached entry is replaced permanently with the freshly loaded user, and
                    // two notification tasks are returned for the caller to await.
                    cachemanager.AddOrUpdatePermanently(userKey, user);
                }
                tasks.AddRange(new List<Task> {
                    _noticationService().NotifyPrivilegesChange(user.Name),
                    _noticationService().NotifyReportPrivilegesChange(user.Name)
                });
            }
            return tasks;
        }

        public void SaveTimeZone(string userName, string timeZone, IUser iuser = null)
        {
            // Opens the user's key or creates it when missing. A first value is stored without
            // audit; a different later value is stored and audited only when iuser is given; an
            // equal value is not written.
            IRegistry registry = this.GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
            IRegistryKey userTZ = registry.Users.OpenSubKey(userName, false);
            if (userTZ == null)
            {
                userTZ = registry.Users.CreateSubKey(userName);
            }
            var oldTimeZone = userTZ.GetValue(TimeZone)?.ToString();
            if (string.IsNullOrEmpty(oldTimeZone))
            {
                userTZ.SetValue(TimeZone, timeZone);
                registry.Save();
            }
            else
            {
                if (oldTimeZone != timeZone)
                {
                    userTZ.SetValue(TimeZone, timeZone);
                    registry.Save();
                    if (iuser != null)
                    {
                        SaveAuditTrail(oldTimeZone, timeZone, "Timezone", iuser);
                    }
                }
            }

        }
        /// <summary>
        /// Validates the config password.
        /// </summary>
        /// <returns>The config password.</returns>
        public async Task<List<object>> ValidateConfigPassword(UserAndGroupModel model)
        {
            // Collects every rule the password breaks as result/message/value entries; an empty
            // list means the password is acceptable.
            Object invalid = new { result = false, message = "", value = "" };
            List<object> lstInvalid = new List<object>();
            // Encoded with the user name as DesEncode's key; if it cannot be decoded, "canDecode"
            // is added, but the remaining checks still run on the decrypted value.
            IEncodeString newPass = new DesEncode(model.Password, false, model.UserName);
            if (!newPass.CanDecode)
            {
                invalid = new { result = true, message = "canDecode", value = "" };
                lstInvalid.Add(invalid);
            }

            IConfig config = this.GetConfig();
            IUser user = VELVOVOUser.GetUser(model.UserName, false);
            // Limits come from the "Password Settings" section; the two flags count as on only
            // when the stored string is exactly "1".
            int minPassLength = config.GetConfig("Password Settings", "Minimum Password").GetInt32(2);
            int maxPassLength = config.GetConfig("Password Settings", "Maximum Password").GetInt32(30); ;
            int passwordCount = config.GetConfig("Password Settings", "Previous Passwords").GetInt32(5);
            bool usedAlphaNum = config.GetConfig("Password Settings", "Combine AlphaNumeric").StringValue == "1" ? true : false;
            bool containsUserAccount = config.GetConfig("Password Settings", "Cannot Contain Username").StringValue == "1" ? true : false;

            var tmpPass = newPass.DecryptValue;

            if (user != null)
            {
                string oldPass = newPass.EncryptValue;
                // For existing users the encrypted form is compared with at most passwordCount
                // stored passwords, and each match adds a "maxCount" entry. Example: passwordCount
                // 5 with seven stored passwords compares only the first five.
                for (int i = 0; i < user.Passwords.Count && i < passwordCount; i++)
                {
                    if (oldPass == user.Passwords[i].ToString())
                    {
                        invalid = new { result = true, message = "maxCount", value = passwordCount };
                        lstInvalid.Add(invalid);
                    }
                }
            }

            // Each length limit applies only when it is above 0. Example: a minimum of 8 and a
            // 6-character password give an entry with message "minLength" and value 8.
            if (minPassLength > 0 && minPassLength > tmpPass.Length)
            {
                invalid = new { result = true, message = "minLength", value = minPassLength };
                lstInvalid.Add(invalid);
            }
            if (maxPassLength > 0 && maxPassLength < tmpPass.Length)
            {
                invalid = new { result = true, message = "maxLength", value = maxPassLength };
                lstInvalid.Add(invalid);
            }
            if (usedAlphaNum && !ValidatePassword(tmpPass))
            {
                invalid = new { result = true, message = "alphaNum", value = "" };
                lstInvalid.Add(invalid);
            }
            if (containsUserAccount)
            {
                var tmpUserName = model.UserName;
                // compareU holds "does not contain the user name", hence the negation in the test
                // below. All comparisons are case-insensitive on the raw password. Example: user
                // "jdoe" with password "Jdoe2024!" is flagged.
                var compareU = !(model.Password.ToLower().Contains(tmpUserName.ToLower()));
                var compareF = false;
                var compareL = false;
                if (!string.IsNullOrEmpty(model.FirstName))
                {
                    compareF = (model.Password.ToLower().Contains(model.FirstName.ToLower()));
                }
                if (!string.IsNullOrEmpty(model.LastName))
                {
                    compareL = (model.Password.ToLower().Contains(model.LastName.ToLower()));
                }
                if (!compareU || compareF || compareL)
                {
                    invalid = new { result = true, message = "containUsername", value = "" };
                    lstInvalid.Add(invalid);
                }
            }
            // Also flagged when the decrypted password appears in the common-password file,
            // ignoring case.
            if (this.IsCommonPassword(tmpPass))
            {
                invalid = new { result = true, message = "isCommonPassword", value = "" };
                lstInvalid.Add(invalid);
            }


            return await Task.FromResult(lstInvalid);
        }


        /// <summary>
        /// Validates the password.
        /// </summary>
        /// <returns><c>true</c>, if password was validated, <c>false</c> otherwise.</returns>
        /// <param name="passWord">Pass word.</param>
        private bool ValidatePassword(string passWord)
        {
            // Requires at least one lowercase letter, one uppercase letter, one digit and one
            // symbol from . : = * ^ / $ # _ + @ & % -, and allows no other characters. Example:
            // "Abc1#" passes, while "Abc1!" fails because ! is outside the set.
            Regex regex = new Regex("^(?=.*[a-z])(?=.*[A-Z])(?=.*\\d)(?=.*[.:=*^/$#_+@&%-])[A-Za-z\\d.:=*^/$#_+@&%-]*$");
            return regex.IsMatch(passWord);
        }
        /// <summary>
        /// Determines whether this instance is contain user account the specified userName password.
        /// </summary>
        /// <returns><c>true</c> if this instance is contain user account the specified userName password; otherwise, <c>false</c>.</returns>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        private bool IsContainUserAccount(string userName, string password)
        {
            // Slides a two-character window over the password and returns false as soon as any
            // pair appears in the user name, ignoring case. Example: "abc" against user "xbc"
            // finds "bc" and returns false; a password shorter than two characters returns true.
            for (int i = 0; i < password.Length - 1; i++)
            {
                if (userName.ToLower().Contains(password.ToLower().Substring(i, 2)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Determines whether this instance is common password the specified password.
        /// </summary>
        /// <returns><c>true</c> if this instance is common password the specified password; otherwise, <c>false</c>.</returns>
        /// <param name="password">Password.</param>
        public bool IsCommonPassword(string password)
        {
            var path = "";
            // The file name is relative, so the path is built from the application base directory.
            if (!System.IO.Path.IsPathRooted(COMMON_PASSWORD_FILE))
            {
                path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, COMMON_PASSWORD_FILE);
            }
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    while (!reader.EndOfStream)
                    {
                        // Only the first field of each line counts, cut at ';' and then at ','; it
                        // is compared with the password ignoring case.
                        var line = reader.ReadLine().Split(';')[0].Split(',')[0];
                        if (password.ToUpper().Equals(line.ToUpper()))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // A missing or unreadable file gives false, so the common-password rule passes
                // when the list cannot be read.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks the user activate.
        /// </summary>
        /// <returns>The user activate.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="listKeys">List keys.</param>
        public async Task<bool> CheckUserActivate(long adminType, ArrayList listKeys)
        {
            // Users always get false; for groups the result is true as soon as any listed group
            // has an activated member.
            if (adminType == (int)UserGroupType.User)
            {
                return await Task.FromResult(false);
            }
            foreach (long key in listKeys)
            {
                UserGroup userGroup = this.GetUserGroupService().GetUserGroup(key);
                foreach (IUser user in userGroup.GetRelations(false))
                {
                    if (user.IsActivated)
                    {
                        return await Task.FromResult(true);
                    }
                }
            }
            return await Task.FromResult(false);
        }
        /// <summary>
        /// Checks the email domain.
        /// </summary>
        /// <returns><c>true</c>, if email domain was checked, <c>false</c> otherwise.</returns>
        /// <param name="email">Email.</param>
        /// <param name="blockDomains">Block domains.</param>
        public bool CheckEmailDomain(string email, string[] blockDomains)
        {
            if (!VELVOVOUser.IsEmailValid(email))
            {
                return false;
            }
            string[] arr = email.Split('@');
            string domainEmail = arr[1];
            if (arr.Length == 2 && !string.IsNullOrEmpty(domainEmail) && blockDomains.Where(domain => domain.Equals(domainEmail)).Any())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks the user exist.
        /// </summary>
        /// <returns>The user exist.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="listNames">List names.</param>
        public async Task<Object> CheckUserExist(long adminType, ArrayList listNames)
        {
            // Returns the names in listNames that already exist as users, joined with ", "; for
            // groups the result is always empty. Example: "ann" and "bob" where only bob exists
            // give "bob".
            List<string> lstName = new List<string>();
            TrsUser newTrsUser = this.GetTrsUser();
            if (adminType == (int)UserGroupType.User)
            {
                foreach (string name in listNames)
                {
                    if (VELVOVOUser.GetUser(name.ToString(), false) != null)
                    {
                        lstName.Add(name.ToString());
                    }
                }
            }
            return await Task.FromResult<Object>(new { result = String.Join(", ", lstName.ToArray()) });
        }

        /// <summary>
        /// Restores the user by id.
        /// </summary>
        /// <returns>The user by id.</returns>
        /// <param name="adminType">Admin type.</param>
        /// <param name="userName">User name.</param>
        /// <param name="listKeys">List keys.</param>
        public async Task<Object> RestoreUserById(long adminType, string userName, ArrayList listKeys)
        {
            Object restored = new { result = false, message = "" };
            if (adminType == (int)UserGroupType.User)
            {
                // Restores each deleted user by key. With error logging enabled, an exception
                // returns "declined" at once and later keys are not restored; otherwise it is
                // swallowed and the loop continues. The result reflects the last successful
                // restore.
                foreach (long item in listKeys)
                {
                    try
                    {
                        var deletedUser = VELVOVOUser.GetDeletedUser(item);
                        // A deleted LDAP user needs a free SSO slot; the refusal returns a
                        // ResultApi instead of the anonymous result shape.
                        if (deletedUser != null && deletedUser.UserType == UserType.LDAP && !CreateGarvanexLicenseService().CanAddNewSsoUser())
                        {
                            return await Task.FromResult(new ResultApi
                            {
                                Status = "Error",
                                Message = _localizer["AdminPlugin.License.Invalid"],
                                Result = false,
                                Code = 200
                            });
                        }
                        VELVOVOUser.RestoreUserById(deletedUser.DataModel.UserName, deletedUser.DataModel.UserKey);
                        restored = new { result = true, message = "restored" };
                    }
                    catch (Exception e)
                    {
                        if (Log.IsErrorEnabled)
                        {
                            Log.Error("RestoreUser threw exception: ", e);
                            restored = new { result = false, message = "declined" };
                            return await Task.FromResult(restored);
                        }
                    }
                }
                try
                {
                    // With exactly one key and a non-empty userName, the restored user is renamed
                    // when the names differ; the audit entry is written before UpdateDb, and
                    // failures are only logged.
                    if (!string.IsNullOrEmpty(userName) && listKeys.Count == 1)
                    {
                        var key = Convert.ToInt64(listKeys[0]);
                        IUser user = VELVOVOUser.GetUser(key, true);
                        if (user != null && user.DataModel.UserName != userName)
                        {
                            var oldValue = user.DataModel.UserName;
                            user.DataModel.UserName = userName;
                            SaveAuditTrail(oldValue, userName, "User Name", user);
                            user.UpdateDb();
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("RestoreUserById threw exception: ", e);
                    }
                }

            }

            return await Task.FromResult(restored);
        }

        public void ClearCacheUserProfile(string userName)
        {
            // Removes the two per-user entries from the cache manager named after
            // UserAuthentication, so later reads must rebuild them; it is called after inserts,
            // edits and deletions of users.
            var currentCacheManager = this.GetCacheFactory().GetCacheManager(string.Empty, typeof(UserAuthentication).FullName);
            currentCacheManager.RemoveData($"SSO_Profile_{userName}");
            currentCacheManager.RemoveData($"IsWindowsUser_{userName}");
        }
    }
}
