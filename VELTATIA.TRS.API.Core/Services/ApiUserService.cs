#nullable disable
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using TimeZoneConverter;
using Unity;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
namespace VELTATIA.TRS.API.Core.Services
{
    /// <summary>
    /// Service behind the user profile screens: reads and writes per-user time zone and date format
    /// in the "User Logon" registry, updates profile fields and audits each change.
    /// </summary>
    public class ApiUserService : IApiUserService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string UserLogonFactoryKey = "User Logon";
        private const string TimeZone = "Time Zone";
        private const string DateTimeFormat = "DateTimeFormat";

        protected IUser _userService;
        private IServiceHelper _serviceHelper;
        private IPropertyService _propertyService;
        protected IHttpContextAccessor _httpContextAccessor;
        protected Func<ICacheFactory> GetCacheFactory;
        [Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }
        [Dependency]
        public Func<UserGroup> GetUserGroupService { get; set; }
        public Func<PropertyBusiness> GetPropertyBusiness;

        [Dependency]
        public Func<IConfiguration> GetConfiguration { get; set; }

        public ApiUserService(IUser userService, IServiceHelper serviceHelper, IHttpContextAccessor httpContextAccessor, ICacheFactory cacheFactory, PropertyBusiness propertyBusiness, IPropertyService propertyService)
        {
            _userService = userService;
            _serviceHelper = serviceHelper;
            _httpContextAccessor = httpContextAccessor;
            GetCacheFactory = () => cacheFactory;
            GetPropertyBusiness = () => propertyBusiness;
            _propertyService = propertyService;
        }

        public async Task<ArrayList> GetTimeZone()
        {
            ArrayList retuslt = new ArrayList();
            var timeZloneInfo = TimeZoneInfo.GetSystemTimeZones();
            if (timeZloneInfo == null)
            {
                return null;
            }
            TimeZoneModel timeZoneModel = new TimeZoneModel();

            foreach (TimeZoneInfo time in timeZloneInfo)
            {
                retuslt.Add(timeZoneModel.Data2Model(time));
            }

            return await Task.FromResult(retuslt);
        }

        public void SaveTimeZone(IUser user, string timeZone)
        {
            // Settings live under a subkey named after the user; it is created on first use so
            // later reads and writes never see a null key.
            IRegistry registry = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);//Lưu xuống Registry các thông tin liên quan đến Settings của User

            IRegistryKey registryKey = registry.Users.OpenSubKey(user.DataModel.UserName, false);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(user.DataModel.UserName);
            }
            var tz = registryKey.GetValue(TimeZone)?.ToString();
            // An empty or missing stored value counts as never set, so the audit entry records the
            // old value as empty, which the audit writer shows as "None".
            if (string.IsNullOrEmpty(tz))
            {

                registryKey.SetValue(TimeZone, timeZone);
                registry.Save();
                SaveAuditTrail(string.Empty, timeZone, "Timezone", user);

                return;
            }

            // Only an actual change is saved and audited; resubmitting the same zone writes
            // nothing.
            if (tz != timeZone)
            {
                registryKey.SetValue(TimeZone, timeZone);
                registry.Save();
                SaveAuditTrail(tz, timeZone, "Timezone", user);              
            }
        }

        /// <summary>
        /// adminType 1 returns one user with every group flagged by membership; any other value
        /// returns one group with every user flagged by membership. The result always holds exactly
        /// one UserAndGroupModel.
        /// </summary>
        public async Task<ArrayList> GetUserGroupProfile(long adminType, long userKey)
        {
            ArrayList finalData = new ArrayList();
            ArrayList userGroup = new ArrayList();
            Hashtable existingTable = new Hashtable();
            //User profile
            if (adminType == (int)UserGroupType.User)
            {
                IUser user = _userService.GetUser(userKey, true);
                IRegistry registry =GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);

                IRegistryKey registryKey = registry.Users.OpenSubKey(user.DataModel.UserName, false);
                if (registryKey == null)
                {
                    registryKey = registry.Users.CreateSubKey(user.DataModel.UserName);
                }
                // Key 0 means a new record with no relations, so nothing is marked selected.
                if (userKey != 0)
                {
                    foreach (IGroup group in user.GetRelations(false))
                    {
                        // Only the keys matter; the Hashtable is used as a set of member IDs.
                        existingTable[group.ID] = null;
                    }
                }
                foreach (UserGroup ug in GetUserGroupService().GetUserGroups())
                {
                    if (existingTable.ContainsKey(ug.ID))
                    {
                        userGroup.Add(new
                        {
                            value = ug.DataModel.UserName,
                            selected = true,
                        });
                    }
                    else
                    {
                        userGroup.Add(new
                        {
                            value = ug.DataModel.UserName,
                            selected = false,
                        });
                    }
                }
                finalData.Add(new UserAndGroupModel
                {
                    UserCategory = user.DataModel.UserCategory,
                    TimeZone = registryKey.GetValue(TimeZone)?.ToString(),
                    DateTimeFormat = GetUserDateTimeFormat(user, registryKey),
                    UserGroup = userGroup
                });
            }
            //Group profile
            else
            {
                UserGroup userGroupModel = GetUserGroupService().GetUserGroup(userKey);
                if (userKey != 0)
                {
                    foreach (IUser user in userGroupModel.GetRelations(false))
                    {
                        existingTable[user.ID] = null;
                    }
                }
                foreach (TrsUser user in _userService.GetUsers(false))
                {
                    if (existingTable.ContainsKey(user.ID))
                    {
                        userGroup.Add(new
                        {
                            value = user.DataModel.UserName,
                            selected = true,
                        });
                    }
                    else
                    {
                        userGroup.Add(new
                        {
                            value = user.DataModel.UserName,
                            selected = false,
                        });
                    }
                }

                finalData.Add(new UserAndGroupModel
                {
                    UserCategory = userGroupModel.DataModel.UserCategory,
                    UserGroup = userGroup
                });
            }
            return await Task.FromResult(finalData);
        }

        /// <summary>
        /// Only Type 1 is handled; any other type changes nothing and still returns true. Any
        /// exception, including from the time zone or format saves, returns false, even though the
        /// database update may already have happened.
        /// </summary>
        public async Task<bool> UpdateProfile(UserProfileModel profile)
        {
            try
            {
                if (profile.Type == 1)
                {
                    IUser user = _userService.GetUser(profile.UserKey, true);
                    // The old values are captured before the model is overwritten so the audit can
                    // compare against them.
                    if (user == null) return await Task.FromResult(false);
                    UserProfileModel currentProfile = new UserProfileModel()
                    {
                        FirstName = user.DataModel.FirstName,
                        LastName = user.DataModel.LastName,
                        MiddleInitial = user.DataModel.MiddleInitial,
                        Email = user.DataModel.Email,
                        Description = user.DataModel.Description
                    };
                    user.DataModel.FirstName = profile.FirstName;
                    user.DataModel.MiddleInitial = profile.MiddleInitial;
                    user.DataModel.LastName = profile.LastName;
                    user.DataModel.Email = profile.Email;
                    user.DataModel.Description = profile.Description;
                    user.UpdateDb();
                    // Drops the cached SSO profile so the next read picks up the new names and
                    // email.
                    GetCacheFactory().GetCacheManager(string.Empty, typeof(UserAuthentication).FullName).RemoveData($"SSO_Profile_{user.DataModel.UserName}");
                    SaveTimeZone(user, profile.Timezone);
                    SaveDateTimeFormat(user, profile.DateTimeFormat);

                    if (currentProfile.FirstName != profile.FirstName)
                    {
                        SaveAuditTrail(currentProfile.FirstName, profile.FirstName, "FirstName", user);
                    }
                    if (currentProfile.MiddleInitial != profile.MiddleInitial)
                    {
                        SaveAuditTrail(currentProfile.MiddleInitial, profile.MiddleInitial, "MiddleInitial", user);
                    }
                    if (currentProfile.LastName != profile.LastName)
                    {
                        SaveAuditTrail(currentProfile.LastName, profile.LastName, "LastName", user);
                    }
                    if (currentProfile.Email != profile.Email)
                    {
                        SaveAuditTrail(currentProfile.Email, profile.Email, "Email", user);
                    }
                    if (currentProfile.Description != profile.Description)
                    {
                        SaveAuditTrail(currentProfile.Description, profile.Description, "Description", user);

                    }
                }
            }
            catch (Exception)
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        private void SaveAuditTrail(string oldValue, string newValue, string name, IUser user)
        {
            // Empty strings are shown as "None" in the trail; null passes through unchanged.
            var oldVal = oldValue == string.Empty ? "None" : oldValue;
            var newVal = newValue == string.Empty ? "None" : newValue;
            var history = new TrsHistory(user.ID, (int)VELTATIA.TRS.Common.Data.Domain.HistoryType.Update, "AuditTrail.User.Modified.4",
                name, oldVal, newVal, user.Name);
            history.UserName = user.Name;
            // The audit call is not awaited, so a failure there does not reach the caller.
            _serviceHelper.AuditTrailService.AuditAsync(history);
        }

        /// <summary>
        /// Falls back to the server's local zone when the read fails or nothing is stored, so the
        /// result is never empty.
        /// </summary>
        public string GetCurrentTimeZoneUser(IUser user)
        {
            string tz = string.Empty;
            try
            {
                IRegistry registry =GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);//Lưu xuống Registry các thông tin liên quan đến Settings của User

                IRegistryKey registryKey = registry.Users.OpenSubKey(user.DataModel.UserName, false);
                if (registryKey == null)
                {
                    registryKey = registry.Users.CreateSubKey(user.DataModel.UserName);
                }
                tz = registryKey.GetValue(TimeZone)?.ToString();
            }
            catch (Exception e)
            {
                Log.Error("Failed to load user timezone", e);
            }

            if (string.IsNullOrEmpty(tz))
            {
                tz = TimeZoneInfo.Local.Id;
            }

            return tz;
        }

        public void SaveDateTimeFormat(IUser user, string format)
        {
            IRegistry registry =GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);//Lưu xuống Registry các thông tin liên quan đến Settings của User

            IRegistryKey registryKey = registry.Users.OpenSubKey(user.DataModel.UserName, false);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(user.DataModel.UserName);
            }

            // The format is stored per language, for example "DateTimeFormat.en-US", and the
            // language comes from the user's SupportLanguage property, defaulting to en-US.
            var propertyModel = new PropertyModel($"SupportLanguage.{user.DataModel.UserName}", null, "en-US");
            var property = GetPropertyBusiness().GetProperty(propertyModel);
            var language = property.PropertyValue.ToString();
            var datetimeFormat = registryKey.GetValue($"DateTimeFormat.{language}")?.ToString();
            if (string.IsNullOrEmpty(datetimeFormat))
            {
                registryKey.SetValue($"DateTimeFormat.{language}", format);
                registry.Save();
                // On first save the audit shows the language default as the old value, because
                // that is what the user was seeing before.
                var defaultValue = GetDefaultDateTimeFormat(language);
                SaveAuditTrail(defaultValue, format, DateTimeFormat, user);

                return;
            }
            if (datetimeFormat != format)
            {
                registryKey.SetValue($"DateTimeFormat.{language}", format);
                registry.Save();
                SaveAuditTrail(datetimeFormat, format, DateTimeFormat, user);

            }
        }

        public string GetUserDateTimeFormat(IUser user, IRegistryKey key = null)
        {
            string format = string.Empty;
            // Callers that already opened the user's key pass it in to skip a second registry
            // lookup.
            if (key == null)
            {
                IRegistry registry =GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);//Lưu xuống Registry các thông tin liên quan đến Settings của User

                key = registry.Users.OpenSubKey(user.DataModel.UserName, false);
                if (key == null)
                {
                    key = registry.Users.CreateSubKey(user.DataModel.UserName);
                }
            }
            var propertyModel = new PropertyModel($"SupportLanguage.{user.DataModel.UserName}", null, "en-US");
            var property = GetPropertyBusiness().GetProperty(propertyModel);
            var language = property.PropertyValue.ToString();
            format = key.GetValue($"DateTimeFormat.{language}")?.ToString();
            // An unset format falls back to the configured language default, then to the culture's
            // full date-time pattern.
            if (string.IsNullOrEmpty(format))
            {
                format = GetDefaultDateTimeFormat(language);
            }

            return format;
        }

        public DatetimeFormatModel GetDateTimeFormatsData()
        {
            try
            {
                var config = GetConfiguration();
                var configSections = config.GetSection("SupportedDateTimeFormat").GetChildren().ToList();
                // With no SupportedDateTimeFormat entries an empty model is returned, and the
                // en-US default is not reported either.
                if (configSections.Count > 0)
                {
                    var formatsList = configSections.Select(x => x.Value).ToList();
                    var defaultDateTime = config.GetSection("SupportedLanguages:en-US:DateTimeFormat")?.Value;
                    var checkDefault = formatsList.FirstOrDefault(x => x.Equals(defaultDateTime, StringComparison.OrdinalIgnoreCase));
                    // The en-US default is put first when the configured list lacks it; the match
                    // ignores case, so no near-duplicate is added.
                    if (defaultDateTime != null && checkDefault == null)
                    {
                        formatsList.Insert(0, defaultDateTime);
                    }

                    return new DatetimeFormatModel
                    {
                        DefaultDateTime = defaultDateTime,
                        DatetimeFormatData = formatsList
                    };
                }
                else
                {
                    return new DatetimeFormatModel();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load datetime format data", ex);
                return new DatetimeFormatModel();
            }
        }

        public string GetDefaultDateTimeFormat(string language)
        {
            string value = GetConfiguration()?.GetSection($"SupportedLanguages:{language}:DateTimeFormat").Value;
            if (string.IsNullOrEmpty(value))
            {
                // GetCultureInfo throws for a language name it does not recognise.
                value = CultureInfo.GetCultureInfo(language).DateTimeFormat.FullDateTimePattern;
            }

            return value;
        }

        public async Task<bool> SaveHistory(PropertyModel property)
        {
            try
            {
                // Changes are attributed to the logged-in user, not to a user taken from the
                // property.
                var user = _serviceHelper.LoginService.User;
                var defaultValue = property.DefaultValue.ToString();
                var propertyValue = property.PropertyValue.ToString();
                // Only a value that differs from the default is audited.
                if (defaultValue != propertyValue)
                {
                    TrsHistory history = null;
                    // The key is expected as "prefix.Name", for example "SupportLanguage.x"; a key
                    // with no dot throws and the method returns false.
                    var propertyKey = property.PropertyKey.Split(".")[1];
                    switch (propertyKey)
                    {
                        case "DefaultApplication":
                            history = new TrsHistory(user.ID, (int)VELTATIA.TRS.Common.Data.Domain.HistoryType.Update, "AuditTrail.User.GeneralUserPreference.1",
                                "Default View", defaultValue, propertyValue);
                            break;
                        case "FullscreenSetting":
                            history = new TrsHistory(user.ID, (int)VELTATIA.TRS.Common.Data.Domain.HistoryType.Update, "AuditTrail.User.GeneralUserPreference.1",
                                "Full screen mode", defaultValue, propertyValue);
                            break;
                    }
                    _serviceHelper.AuditTrailService.Audit(history);
                }
            }
            catch (Exception)
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// The user argument is not read; the logged-in user's zone and format are used.
        /// </summary>
        public string GetDateTimeFromUserZone(IUser user)
        {
            var userLogin=_serviceHelper.LoginService.User;
            var currentTimeZone = GetCurrentTimeZoneUser(userLogin);
            var datetimeFormat = GetUserDateTimeFormat(userLogin);
            return DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(DateTime.Now, currentTimeZone).ToString(datetimeFormat);
        }

        public string GetUTCOffet(bool hasDaylight = false)
        {
            string standardName;
            TimeZoneInfo timeZoneInfo;
            // Get the user's timezone
            standardName = GetCurrentTimeZoneUser(_serviceHelper.LoginService.User);

            // Find the timezone id
            timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(standardName);

            if (hasDaylight == true)
            {
                // TimeSpan prints as "hh:mm:ss" for whole offsets; dropping the last three
                // characters leaves "hh:mm", so +05:30 gives "UTC +05:30" and -08:00 gives "UTC
                // -08:00".
                var timeString = timeZoneInfo.GetUtcOffset(DateTime.Now).ToString();
                var timespan = timeString.Remove(timeString.Length - 3);

                if (!timespan.Contains("-"))
                {
                    return ("UTC +" + timespan);

                }
                return ("UTC " + timespan);
            }

            // Without daylight the offset is cut from the display name, for example "(UTC+05:30)
            // Chennai" becomes "UTC+05:30" and "(UTC-05:00) ..." becomes "UTC-05"; only ":00" is
            // removed.
            string[] timeArray = timeZoneInfo.DisplayName.Split(' ');
            string extractTime = String.Empty;
            if (timeArray.Length>0)
            {
                extractTime = System.Text.RegularExpressions.Regex.Replace(timeArray[0], @":00|\(|\)", "");
            }
            return extractTime;
        }

        public bool SaveDifferentTimeZone(TimeZoneModel timeZoneModel)
        {
            try
            {
                // The display name is passed to TZConvert, which resolves IANA or Windows ids; the
                // zone is stored by its resolved Id, and an unknown name throws and returns false.
                TimeZoneInfo windowsInfo = TZConvert.GetTimeZoneInfo(timeZoneModel.DisplayName);
                if (windowsInfo != null)
                {
                    SaveTimeZone(_serviceHelper.LoginService.User,windowsInfo.Id);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
    }
}
