/*
 * Serves the notification inbox and sends outgoing notifications. It reads, counts and flags
 * stored messages through an INotificationMessage instance, and keeps each user's alert and e-mail
 * preferences as property settings. It delivers a NotificationModel to a user or group as stored
 * messages, private messages and SMTP mail. Notify ties these together: it builds the text, routes
 * it through SendNotification or a direct save, then always tries SendEmailNotify. Collaborators
 * arrive as Unity-injected factories, and several are invoked again on every access. Per-product,
 * per-host license values live in a registry tree that one pair of helpers reads and writes.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Interface.NoticationMessage;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Constants;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;
using VELTATIA.TRS.API.Core.Services;
using Microsoft.AspNetCore.Hosting;
using YamlDotNet.Serialization;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using System.Text;
using System.Net.Mail;
using System.Dynamic;
using VELTATIA.TRS.Common.Configuration;
using System.Security.Cryptography;
using System.Configuration;

namespace VELTATIA.TRS.API.Core.Business
{
    public class NotificationMessageBusiness : IDisposable
    {
        #region DI
        [global::Unity.Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }

        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Cache for the helper built by GetServiceHelper; it stays null until ServiceHelper is
        /// first read.
        /// </summary>
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Calls the factory only while nothing is cached and the factory is set, then reuses that
        /// instance. If the factory was never injected, this returns null and callers that
        /// dereference it will throw.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }

                return _serviceHelper;
            }
        }

        [global::Unity.Dependency]
        public Func<INotificationMessage> NotificationMessageService { get; set; }

        [global::Unity.Dependency]
        public Func<IPropertyService> GetPropertyService { get; set; }

        [global::Unity.Dependency]
        public Func<string, IPropertyService> GetPropertyServiceWithParam { get; set; }

        [global::Unity.Dependency]
        public Lazy<IObjectGenerator> ObjectGeneratorService { get; set; }

        [global::Unity.Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        [global::Unity.Dependency]
        public Func<NoticationService> _noticationService { get; set; }

        /// <summary>
        /// Null-propagating chain, so this is null when the helper, its login service or its user
        /// is missing, rather than throwing.
        /// </summary>
        protected IUser LoggedinUser => ServiceHelper?.LoginService?.User;

        /// <summary>
        /// Expression-bodied property, so each read calls the CreateTrsUser factory again instead
        /// of reusing one object.
        /// </summary>
        private TrsUser velvoVoUser => CreateTrsUser();

        [global::Unity.Dependency]
        public Func<UserGroup> CreateUserGroup { get; set; }

        /// <summary>
        /// Like velvoVoUser, this calls its factory again on every read.
        /// </summary>
        private UserGroup velvoVoGroup => CreateUserGroup();

        [global::Unity.Dependency]
        public Func<IUserService> GetUserService { get; set; }

        private IUserService _userService;
        /// <summary>
        /// Lazily built and cached the same way as ServiceHelper; it is null while GetUserService
        /// is not injected.
        /// </summary>
        public IUserService UserService
        {
            get
            {
                if (_userService == null && GetUserService != null)
                {
                    _userService = GetUserService();
                }

                return _userService;
            }
        }
        #endregion

        public NotificationMessageBusiness() { }
        #region Properties

        /// <summary>
        /// One logger shared by all instances; it is named after the declaring type found by
        /// reflection at type initialization.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Const Values
        public const int UNREAD = 1;
        /// <summary>
        /// Property key under which the in-app alert toggles for each message type are stored.
        /// </summary>
        private const string TURNOFFALERTSettingsKey = @"TurnOffAlert.Settings";
        /// <summary>
        /// Property key under which the e-mail toggles for each message type are stored.
        /// SaveSettings chooses between this key and the one above.
        /// </summary>
        private const string SendEmailSettingsKey = @"SendEmailNotification.Settings";
        private const string NotificationLicenseKey = "NotificationLicense";
        private const string TrsLicenseNotification = "TrsLicenseNotification";
        private const string TrsHostName = "TrsHostName";
        private const string TrsSubServerKey = "TrsSubServerKey";

        /// <summary>
        /// Registry value names, one per product; the two license-name switch blocks below map
        /// names onto them.
        /// </summary>
        private const string XPMessageStatus = "XPMessageStatus";
        private const string ViewerMessageStatus = "ViewerMessageStatus";
        private const string RegionalMessageStatus = "RegionalMessageStatus";
        private const string RPSMessageStatus = "RPSMessageStatus";
        private const string ISMMessageStatus = "ISMMessageStatus";

        /// <summary>
        /// Registry value names for the ISM schedule data, each read and written through its own
        /// Save/Get pair.
        /// </summary>
        private const string ISMLicenseStartDay = "ISMLicenseStartDay";
        private const string ISMLicenseEndDate = "ISMLicenseEndDate";
        private const string ISMLicenseResendPlan = "ISMLicenseResendPlan";
        private const string ISMLicenseResendNumberDay = "ISMLicenseResendNumberDay";
        #endregion

        #region methods
        /// <summary>
        /// Returns the messages for the given type, category and user, with each CreateDate shifted
        /// from server-local time to the logged-in user's zone. The zone lookup runs before the
        /// try, so its failures reach the caller. Failures inside the try are only logged, and the
        /// result is then null instead of an empty list.
        /// </summary>
        public async Task<List<NotificationMessageModel>> GetMessagesNotification(int type, int category, string userName)
        {
            INotificationMessage notification = NotificationMessageService();
            List<NotificationMessageModel> result = null;
            var userTimeZone = UserService.GetCurrentTimeZoneUser(LoggedinUser);

            try
            {
                result = notification.GetMessagesNotification(type, category, userName)
                                        .Select(x =>
                                        {
                                            // Writes the converted time back onto the source item
                                            // before mapping, so the model built on the next line
                                            // carries the user-zone time.
                                            x.CreateDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(x.CreateDate, userTimeZone);
                                            return new NotificationMessageModel().ToModel(x);
                                        }).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("GetMessagesNotification: " + ex.Message);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Makes one count query per entry in MESSAGETYPES and returns one model per entry. Each
        /// model is labelled with the dictionary key, which is the display name, not the numeric
        /// type.
        /// </summary>
        public async Task<List<NotificationMessageTypeModel>> CountMessagesNotificationByType(string userName)
        {
            INotificationMessage notification = NotificationMessageService();
            List<NotificationMessageTypeModel> messageTypes = new List<NotificationMessageTypeModel>();

            // If any query throws, the loop stops and the entries collected so far are returned,
            // so the list can be shorter than MESSAGETYPES.
            try
            {
                foreach (string key in TrsNotificationTypeConstants.MESSAGETYPES.Keys)
                {
                    NotificationMessageType messageType = notification.GetMessagesNotificationByMessageType(TrsNotificationTypeConstants.MESSAGETYPES[key], userName);
                    NotificationMessageTypeModel messageTypeModel = new NotificationMessageTypeModel().ToModel(messageType);
                    messageTypeModel.MessageText = key;
                    messageTypes.Add(messageTypeModel);
                }

            }
            catch (Exception ex)
            {
                Log.Error("CountMessagesNotificationByType: " + ex.Message);
            }
            return await Task.FromResult(messageTypes);
        }

        /// <summary>
        /// Reports whether the user has any unread message in a type whose alert setting has a
        /// Value other than true. It returns false when every type's Value is true or when anything
        /// throws.
        /// </summary>
        public async Task<bool> IsExsitedUnReadMessage(string userName)
        {
            INotificationMessage notification = NotificationMessageService();
            bool isExistedUnReadMessage = false;
            // 1. Load TurnOffAlert setting of current logged in user
            int unReadMessagesNo = 0;
            try
            {
                // The argument is passed on as LoadAlertSettings' userRole parameter, and that
                // method reads the settings from GetPropertyService without using it.
                NotificationTurnOffAlertModel[] alertSettings = await LoadAlertSettings(userName);
                // 2. Count unread messages of all types it user turn on alert for  all types

                NotificationTurnOffAlertModel[] turnOnAllSettings = alertSettings.Where(alert => alert.Value == true)?.ToArray();
                if (turnOnAllSettings == null)
                {
                    // 3. Return: true :have unread messages and false : don't have unread messages
                    unReadMessagesNo = notification.CountUnReadMessage(userName);
                    isExistedUnReadMessage = unReadMessagesNo > 0;
                }
                else
                {
                    // Examines only settings whose Value is not true; each Type holds the numeric
                    // message type as a string, hence the int.Parse below.
                    NotificationTurnOffAlertModel[] turnOnAlertSettings = alertSettings.Where(alert => alert.Value != true)?.ToArray();

                    foreach (NotificationTurnOffAlertModel turOnSetting in turnOnAlertSettings)
                    {
                        // Stops at the first type with a positive count. For example, with
                        // settings "1"=false and "2"=false, a count of 0 for type 1 and 3 for type
                        // 2 ends the loop at type 2 and returns true.
                        unReadMessagesNo = notification.CountMessagesNotificationByMessageType(int.Parse(turOnSetting.Type), userName);
                        if (unReadMessagesNo > 0)
                        {
                            isExistedUnReadMessage = true;
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("IsExsitedUnReadMessage: " + ex.Message);
            }
            return await Task.FromResult(isExistedUnReadMessage);
        }

        /// <summary>
        /// Builds the dashboard payload. When actionType is true it includes per-type counts;
        /// otherwise MessageTypes stays an empty list.
        /// </summary>
        public async Task<NotificationObjectModel> LoadNotificationMessages(int type, int category, bool actionType, string userName)
        {
            NotificationObjectModel data = new NotificationObjectModel();
            try
            {
                var messageTypes = new List<NotificationMessageTypeModel>();
                if (actionType == true)
                {
                    // Count UnRead and Count All type of messages: For initalization dashboard
                    messageTypes = await CountMessagesNotificationByType(userName);
                }

                // Load notification message details:init and load filter tabs
                var messages = await GetMessagesNotification(type, category, userName);

                data.MessagesList = messages;
                data.MessageTypes = messageTypes;
            }
            catch (Exception ex)
            {
                Log.Error("LoadNotificationMessages: " + ex.Message);
            }
            return await Task.FromResult(data);
        }

        /// <summary>
        /// Add new message from server
        /// </summary>
        /// <param name="notificationModel"></param>
        /// <returns></returns>
        public async Task<long> AddNoticationMessage(NotificationMessageModel notificationModel)
        {
            // The same INotificationMessage instance is filled from the model, inserted and then
            // read for its key, so all three steps must use this one object.
            INotificationMessage notification = NotificationMessageService();
            try
            {
                notificationModel.ToDataModel(notification, notificationModel);
                notification.InsertDb();
                // The audit entry is credited to the user returned by a fresh GetServiceHelper()
                // call, and it records the recipient user name from the data model.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID, (int)AuditTrailConstants.SERVER_CATEGORY,
                    "AuditTrail.NotificationMessage.Created.1", notification.DataModel.UserName));
            }
            catch (Exception ex)
            {
                Log.Error("AddNoticationMessage: " + ex.Message);
            }
            // The key is read from the data model even after a caught failure, so callers must
            // judge success by the value itself.
            return await Task.FromResult(notification.DataModel.NotificationMessageKey);
        }

        /// <summary>
        /// Marks messages as read by passing their keys to UpdateNotificationMessages as one
        /// comma-separated string. For example, [4, 7, 9] becomes "4,7,9", and an empty list passes
        /// an empty string.
        /// </summary>
        public async Task<bool> MaskAsReadMessages(List<int> notificationKeys)
        {
            INotificationMessage notification = NotificationMessageService();
            // Starts as true, so if the update call throws, the method still returns true.
            bool result = true;
            try
            {
                string notificationKeyStr = string.Empty;
                if (notificationKeys.Count > 0)
                {
                    notificationKeyStr = string.Join(",", notificationKeys.ToArray());
                }
                // The action word "maskasread" tells the shared update method which change to
                // apply.
                result = notification.UpdateNotificationMessages(notificationKeyStr, "maskasread");
            }
            catch (Exception ex)
            {
                Log.Error("MaskAsReadMessages: " + ex.Message);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Mirror of MaskAsReadMessages that sends "maskasunread"; the key joining and the initial
        /// true result work the same way.
        /// </summary>
        public async Task<bool> MaskAsUnReadMessages(List<int> notificationKeys)
        {
            INotificationMessage notification = NotificationMessageService();
            bool result = true;
            try
            {
                string notificationKeyStr = string.Empty;
                if (notificationKeys.Count > 0)
                {
                    notificationKeyStr = string.Join(",", notificationKeys.ToArray());
                }
                result = notification.UpdateNotificationMessages(notificationKeyStr, "maskasunread");
            }
            catch (Exception ex)
            {
                Log.Error("MaskAsUnReadMessages: " + ex.Message);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Sends "deleted" through the same update path, so deletion reuses the comma-separated key
        /// format of the two methods above.
        /// </summary>
        public async Task<bool> DeleteMessages(List<int> notificationKeys)
        {
            INotificationMessage notification = NotificationMessageService();
            bool result = true;
            try
            {
                string notificationKeyStr = string.Empty;
                if (notificationKeys.Count > 0)
                {
                    notificationKeyStr = string.Join(",", notificationKeys.ToArray());
                }
                result = notification.UpdateNotificationMessages(notificationKeyStr, "deleted");
            }
            catch (Exception ex)
            {
                Log.Error("DeleteMessages: " + ex.Message);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Merges the given toggles into the stored ones and returns the merged array. The first
        /// element's isAlert picks the key: true means the alert settings, false means the e-mail
        /// settings. An empty array throws on index 0; the catch logs it and returns whatever
        /// newSettings holds.
        /// </summary>
        public async Task<NotificationTurnOffAlertModel[]> SaveSettings(NotificationTurnOffAlertModel[] turnOffAlertSettings)
        {
            TurnOffAlertSetting newSettings = new TurnOffAlertSetting();
            IPropertyService propertyService = GetPropertyService();
            try
            {
                string key = turnOffAlertSettings[0].isAlert ? TURNOFFALERTSettingsKey : SendEmailSettingsKey;
                var result = propertyService.GetProperty(key, newSettings);
                newSettings = result as TurnOffAlertSetting;
                // With nothing stored yet, the incoming array is taken as the whole setting set.
                if (newSettings.Settings == null || newSettings.Settings.Length < 1)
                {
                    newSettings.Settings = turnOffAlertSettings;
                }
                else
                {
                    foreach (var setting in turnOffAlertSettings)
                    {
                        // Types are matched case-insensitively. For example, with stored types "1"
                        // and "2" and incoming "2"=true and "5"=false, index 1 gets Value true and
                        // "5" is appended, which gives three entries.
                        var index = Array.FindIndex(newSettings.Settings, t => t.Type.Equals(setting.Type, StringComparison.OrdinalIgnoreCase));

                        // Replace and insert new setting model
                        if (index != -1)
                        {
                            newSettings.Settings[index].Value = setting.Value;
                        }
                        else
                        {
                            // Append plus ToArray builds a new array for each missing type,
                            // because the stored settings are a fixed-size array.
                            newSettings.Settings = newSettings.Settings.Append(setting).ToArray();
                        }
                    }
                }

                // UnloadService is called only on the success path, after the merge is complete.
                propertyService.UnloadService();
                return await Task.FromResult(newSettings.Settings);

            }
            catch (Exception ex)
            {
                Log.Error("Failed to save turn off alert settings", ex);
            }

            return await Task.FromResult(newSettings.Settings);

        }

        /// <summary>
        /// Returns the stored alert toggles. On first use, when none exist, it seeds one entry per
        /// message type with Value false. The caller in IsExsitedUnReadMessage treats a Value other
        /// than true as alert on.
        /// </summary>
        public async Task<NotificationTurnOffAlertModel[]> LoadAlertSettings(string userRole)
        {
            TurnOffAlertSetting defaultSetting = new TurnOffAlertSetting();
            var result = GetPropertyService().GetProperty(TURNOFFALERTSettingsKey, defaultSetting) as TurnOffAlertSetting;
            if (result.Settings == null)
            {
                List<NotificationTurnOffAlertModel> alertSettings = new List<NotificationTurnOffAlertModel>();
                foreach (string key in TrsNotificationTypeConstants.MESSAGETYPES.Keys)
                {
                    NotificationTurnOffAlertModel notificationTurnOffAlertModel = new NotificationTurnOffAlertModel();
                    notificationTurnOffAlertModel.Type = TrsNotificationTypeConstants.MESSAGETYPES[key].ToString();
                    notificationTurnOffAlertModel.Value = false;
                    // isAlert true makes SaveSettings write these defaults under the alert key,
                    // not the e-mail key.
                    notificationTurnOffAlertModel.isAlert = true;
                    alertSettings.Add(notificationTurnOffAlertModel);
                }


                // This is false only when MESSAGETYPES is empty; the null Settings is then
                // returned as it is.
                if (alertSettings.Count > 0)
                {
                    result.Settings = await SaveSettings(alertSettings.ToArray());
                }
            }

            return await Task.FromResult(result.Settings);

        }

        /// <summary>
        /// Builds a YAML serializer with the CustomSerialize type converter; Notify uses it to
        /// render message variables below the message text.
        /// </summary>
        public YamlDotNet.Serialization.ISerializer CustomSerialize()
        {
            var serializer = new YamlDotNet.Serialization.SerializerBuilder()
            .WithTypeConverter(
                new CustomSerialize()
            )
            .Build();

            return serializer;
        }

        /// <summary>
        /// Expands the model's target into individual recipients, then stores and pushes one
        /// message per recipient. An AccessType other than User or UserGroup yields no recipients
        /// and sends nothing. Exceptions are logged as fatal and not rethrown.
        /// </summary>
        public async Task SendNotification(NotificationModel model, string message)
        {
            try
            {
                // Find out assigned user
                var users = new List<NotificationModel>();
                NotificationModel notificationModel = new NotificationModel();
                if (model.AccessType == (long)TrsEnum.User)
                {
                    var selecteduser = velvoVoUser.GetUser(model.UserId, true);
                    // The user object is cast to IWCFObject<VelvovoUsergroup> to reach its data
                    // model's UserName; an object without that interface throws and ends in the
                    // catch.
                    users.Add(notificationModel.Data2Model(((IWCFObject<VelvovoUsergroup>)selecteduser).DataModel.UserName, message, null, model.NotificationType));
                }
                else if (model.AccessType == (long)TrsEnum.UserGroup)
                {
                    // GetRelations(true) returns the group's members, and every member becomes its
                    // own recipient entry.
                    var selectedGroup = velvoVoGroup.GetUserGroup(model.GroupId);
                    // The group members are cast to IWCFObject<VelvovoUsergroup>, so every relation
                    // must expose that data model to get its user name.
                    foreach (IUser item in selectedGroup.GetRelations(true))
                    {
                        users.Add(notificationModel.Data2Model(((IWCFObject<VelvovoUsergroup>)item).DataModel.UserName, message, null, model.NotificationType));
                    }
                }

                // The private message goes out only when the store call returns a positive key. A
                // failed or zero-key insert skips the push for that user and moves on to the next
                // one.
                foreach (var user in users)
                {
                    NotificationMessageModel data = await _noticationService().ToNotificationModel(user.UserName, message, user.NotificationType);
                    if (await _noticationService().AddNoticationMessage(data) > 0)
                    {
                        MessageModel messageModel = data.ToMessageModel();
                        // send a private message to user
                        await _noticationService().SendPrivateMessage(messageModel);
                    }

                }
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Log.Fatal("SendNotification throws exception", ex);

            }
        }

        /// <summary>
        /// E-mail counterpart of LoadAlertSettings. It seeds defaults with isAlert false, so
        /// SaveSettings stores them under the e-mail key.
        /// </summary>
        public async Task<NotificationTurnOffAlertModel[]> LoadSendEmailSettings(string userRole)
        {
            TurnOffAlertSetting defaultSetting = new TurnOffAlertSetting();
            var result = GetPropertyService().GetProperty(SendEmailSettingsKey, defaultSetting) as TurnOffAlertSetting;
            if (result.Settings == null)
            {
                List<NotificationTurnOffAlertModel> alertSettings = new List<NotificationTurnOffAlertModel>();
                foreach (string key in TrsNotificationTypeConstants.MESSAGETYPES.Keys)
                {
                    NotificationTurnOffAlertModel notificationTurnOffAlertModel = new NotificationTurnOffAlertModel();
                    notificationTurnOffAlertModel.Type = TrsNotificationTypeConstants.MESSAGETYPES[key].ToString();
                    notificationTurnOffAlertModel.Value = false;
                    notificationTurnOffAlertModel.isAlert = false;
                    alertSettings.Add(notificationTurnOffAlertModel);
                }


                if (alertSettings.Count > 0)
                {
                    result.Settings = await SaveSettings(alertSettings.ToArray());
                }
            }

            return await Task.FromResult(result.Settings);

        }

        /// <summary>
        /// Load LoadListUserAssign
        /// </summary>
        /// <returns></returns>
        private IList<IUser> LoadListUserAssign(NotificationModel model)
        {
            IList<IUser> selectedUsers = new List<IUser>();

            if (model.AccessType == (long)TrsEnum.User)
            {
                var selecteduser = velvoVoUser.GetUser(model.UserId, true);
                // A single user who fails the check leaves the list empty, so SendEmailNotify
                // returns false.
                if (CheckPropertiesReview(selecteduser, model.NotificationType))
                {
                    selectedUsers.Add(selecteduser);
                }
            }
            else if (model.AccessType == (long)TrsEnum.UserGroup)
            {
                var selectedGroup = velvoVoGroup.GetUserGroup(model.GroupId);
                foreach (IUser item in selectedGroup.GetRelations(true))
                {
                    if (CheckPropertiesReview(item, model.NotificationType))
                    {
                        selectedUsers.Add(item);
                    }
                }
            }

            return selectedUsers;
        }

        /// <summary>
        /// Check user on properties table
        /// </summary>
        /// <param name="assignUser"></param>
        /// <param name="notificationType"></param>
        /// <returns></returns>
        private bool CheckPropertiesReview(IUser assignUser, int notificationType)
        {
            try
            {
                // The service is created for the assigned user's name, so the settings read are
                // that user's, not the caller's.
                IPropertyService propertyService = GetPropertyServiceWithParam(assignUser.Name);
                if (propertyService == null)
                {
                    return false;
                }
                TurnOffAlertSetting defaultSetting = new TurnOffAlertSetting();
                var result = propertyService.GetProperty(SendEmailSettingsKey, defaultSetting) as TurnOffAlertSetting;

                if (result.Settings == null)
                {
                    return false;
                }

                var index = Array.FindIndex(result.Settings, t => t.Type.Equals(notificationType.ToString(), StringComparison.OrdinalIgnoreCase));

                if (index == -1)
                {
                    return false;
                }

                if (result.Settings[index].Value != true)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works out recipient addresses and a sender, then sends one plain-text UTF-8 mail through
        /// the SMTP server in the configuration. It returns true only after SmtpClient.Send
        /// completes; every skip or failure path returns false.
        /// </summary>
        public async Task<bool> SendEmailNotify(NotificationModel model, string message)
        {
            bool IsAdminAccount = false;
            string emailAddressReceive = string.Empty;
            // Check status turn on alert for notification type
            // If turn off => return
            // 2. Find valid email address of listed users if turn on sending email
            if (model.NotificationType == TrsNotificationTypeConstants.MESSAGETYPES["Job Status"])
            {
                IsAdminAccount = true;
                // If turn off => return
                if (model.SendEmailNotification == false)
                {
                    return await Task.FromResult(false);
                }

            }

            // When select assign user/group. Check valid properties
            if (model.AccessType != (long)TrsEnum.None)
            {
                IList<IUser> selectedUsers = new List<IUser>();

                // With an explicit target, only users that passed CheckPropertiesReview are
                // mailed, and users without an address are skipped.
                selectedUsers = LoadListUserAssign(model);

                if (selectedUsers.Count() == 0)
                {
                    // return false becase no valid users
                    return await Task.FromResult(false);
                }

                foreach (var user in selectedUsers)
                {
                    if (((IWCFObject<VelvovoUsergroup>)user).DataModel.Email != null && ((IWCFObject<VelvovoUsergroup>)user).DataModel.Email != string.Empty)
                    {
                        // Addresses are joined with ';' and the trailing separator is trimmed. For
                        // example, a@x and b@y build "a@x;b@y;", which becomes "a@x;b@y".
                        emailAddressReceive += $"{((IWCFObject<VelvovoUsergroup>)user).DataModel.Email};";
                    }
                }

                // If exist one user 
                if (emailAddressReceive != string.Empty)
                {
                    emailAddressReceive = emailAddressReceive.TrimEnd(";".ToCharArray());
                }
            }
            else // No assign user/group
            {
                // Without an explicit target, model.UserName is first tried as a user name and
                // then as a group name. This path does not apply the per-user e-mail setting
                // check.
                var velvoVoUser = this.velvoVoUser.GetUser(model.UserName, false);
                if (velvoVoUser != null)
                {
                    emailAddressReceive = ((IWCFObject<VelvovoUsergroup>)velvoVoUser).DataModel.Email;
                }
                else
                {
                    var velvoVoGroup = this.velvoVoGroup.GetUserGroup(model.UserName);
                    foreach (var user in velvoVoGroup.GetRelations(true))
                    {
                        if (((IWCFObject<VelvovoUsergroup>)user).DataModel.Email != null && ((IWCFObject<VelvovoUsergroup>)user).DataModel.Email != string.Empty)
                        {
                            emailAddressReceive += $"{((IWCFObject<VelvovoUsergroup>)user).DataModel.Email};";
                        }
                    }

                    // If exist one user 
                    if (emailAddressReceive != string.Empty)
                    {
                        emailAddressReceive = emailAddressReceive.TrimEnd(";".ToCharArray());
                    }
                }
            }

            // A single user's Email can be null here, so both null and empty mean there is nobody
            // to mail.
            if (emailAddressReceive == null || emailAddressReceive == string.Empty)
            {
                return await Task.FromResult(false);
            }

            // Find email from address
            try
            {
                // SMTPServer may be "host" or "host:port"; a missing setting skips sending and
                // returns false.
                string host = ConfigurationManager.AppSettings["SMTPServer"];

                // Find email address source
                if (host != null)
                {
                    // Initialize "From" addresses
                    IUser trsUser = null;
                    if (IsAdminAccount)
                    {
                        // For Job Status, the sender is the user named in the model; otherwise it
                        // is the logged-in user, falling back to that named user.
                        trsUser = velvoVoUser.GetUser(model.UserName, false);
                    }
                    else
                    {
                        trsUser = LoggedinUser;
                        if (trsUser == null && !string.IsNullOrEmpty(model.UserName))
                        {
                            trsUser = velvoVoUser.GetUser(model.UserName, false);
                        }
                    }

                    // No exist login user or any user in group
                    if (trsUser == null)
                    {
                        return await Task.FromResult(false);
                    }

                    // The display name joins three fields with single spaces. An empty middle
                    // initial gives "Ann  Lee" with two spaces.
                    string fromUser = ((IWCFObject<VelvovoUsergroup>)trsUser).DataModel.FirstName + " "
                                                + ((IWCFObject<VelvovoUsergroup>)trsUser).DataModel.MiddleInitial + " "
                                                + ((IWCFObject<VelvovoUsergroup>)trsUser).DataModel.LastName;
                    // The configured SMTPSender address overrides the user's own address whenever
                    // it is set.
                    string fromAddress = !string.IsNullOrEmpty(SMTPSender) ? SMTPSender : ((IWCFObject<VelvovoUsergroup>)trsUser).DataModel.Email;

                    if (fromAddress.Trim() == string.Empty)
                    {
                        return await Task.FromResult(false);
                    }

                    MailAddress from = new MailAddress(fromAddress, fromUser);
                    MailMessage mailMessage = new MailMessage();
                    mailMessage.From = from;

                    foreach (var  email in emailAddressReceive.Split(';'))
                    {
                        mailMessage.To.Add(email);
                    }

                    // Without a subject, the first MESSAGETYPES key whose value equals the type is
                    // used; if none matches, the default pair gives a null subject.
                    mailMessage.Subject = string.IsNullOrEmpty(model.Subject) == true ? TrsNotificationTypeConstants.MESSAGETYPES.FirstOrDefault(x => x.Value == model.NotificationType).Key : model.Subject;
                    mailMessage.BodyEncoding = Encoding.UTF8;
                    mailMessage.IsBodyHtml = false;

                    mailMessage.Body = message;

                    // Splitting into at most two parts keeps everything after the first colon
                    // together. For example, "host:587" gives ["host", "587"].
                    string[] ss = host.Split(":".ToCharArray(), 2);
                    SmtpClient smtpClient = new SmtpClient(ss[0]);
                    // Credentials are applied before the port is set. A port that won't parse is
                    // logged and the client keeps its default port.
                    InitializeSMTPCredential(smtpClient);
                    if (ss.Length > 1)
                    {
                        try
                        {
                            smtpClient.Port = Convert.ToInt32(ss[1]);
                        }
                        catch (FormatException ex)
                        {
                            Log.Error(ex);
                        }
                    }
                    smtpClient.Send(mailMessage);
                    mailMessage.Dispose();
                    smtpClient.Dispose();
                    return await Task.FromResult(true);
                }

                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error("SendEmailNotify throws exception", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Read once when the type is initialized, so changing SMTPSender later in the
        /// configuration has no effect until restart.
        /// </summary>
        private static readonly string SMTPSender = ConfigurationManager.AppSettings["SMTPSender"];
        /// <summary>
        /// Entry point for a notification. It appends the YAML of any message variables, stores and
        /// pushes the message either per recipient or for model.UserName, and always tries e-mail
        /// after that. The e-mail result is ignored, and every exception is logged as fatal and
        /// swallowed.
        /// </summary>
        public async Task Notify(NotificationModel notificationModel)
        {
            try
            {
                var notificationMess = notificationModel.Message;

                if (notificationModel.MessageVariables != null)
                {
                    var variablesMess = notificationModel.MessageVariables;

                    // A Json.NET JObject becomes an ExpandoObject so the YAML serializer sees
                    // plain key/value members, not token objects. Any other object is serialized
                    // as it is.
                    variablesMess = (variablesMess as JObject)?.ToObject<ExpandoObject>() ?? variablesMess;

                    // The variables follow two newlines. For example, {"id": 5} appends a YAML
                    // line like "id: 5" below the message.
                    notificationMess += $"\n\n{CustomSerialize().Serialize(variablesMess)}";
                }

                if (notificationModel.AccessType != (long)TrsEnum.None)
                {
                    // Collect UserList
                    await SendNotification(notificationModel, notificationMess);
                }
                else
                {
                    // Just save in server
                    var data = await _noticationService().ToNotificationModel(notificationModel.UserName, notificationMess, notificationModel.NotificationType);
                    if (await _noticationService().AddNoticationMessage(data) > 0)
                    {
                        MessageModel messageModel = data.ToMessageModel();
                        await _noticationService().SendPrivateMessage(messageModel);
                    }
                }

                // Send Email
                await SendEmailNotify(notificationModel, notificationMess);
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Log.Fatal("Notify throws exception", ex);
            }
        }

        /// <summary>
        /// Sets credentials only when both SMTPUsername and SMTPPassword are configured. The stored
        /// password goes through the AES cryptography provider and its DecryptValue is used. Any
        /// error is logged and leaves the client without credentials.
        /// </summary>
        public void InitializeSMTPCredential(SmtpClient client)
        {
            try
            {
                string SMTPUser = System.Configuration.ConfigurationManager.AppSettings["SMTPUsername"];
                if (!string.IsNullOrEmpty(SMTPUser))
                {
                    string password = System.Configuration.ConfigurationManager.AppSettings["SMTPPassword"];
                    if (!string.IsNullOrEmpty(password))
                    {
                        ICryptographyData encriptValue = CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.AesCryptographyAlgorithm, password, true);

                        client.Credentials = new NetworkCredential(SMTPUser, encriptValue.DecryptValue);

                        bool bEnableSSL = false;
                        // EnableSSL is read only inside the credential branch; a missing or
                        // unparsable value leaves SSL off.
                        System.Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["EnableSSL"], out bEnableSSL);
                        client.EnableSsl = bEnableSSL;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed when initialize SMTP client credential: ", ex);
                }
            }
        }

        /// <summary>
        /// Maps a product name to its registry value name and stores the status there as "True" or
        /// "False". Names are compared case-sensitively, and an unknown name leaves the value name
        /// as an empty string.
        /// </summary>
        public void SaveProductStatusLicenseMessage(bool status, string licenseName, string hostName)
        {
            string licenseProductKey = "";
            if (licenseName.Equals("eCTDXPress"))
            {
                licenseProductKey = XPMessageStatus;
            }
            else if (licenseName.Equals("Viewer"))
            {
                licenseProductKey = ViewerMessageStatus;
            }
            else if (licenseName.Equals("Regional"))
            {
                licenseProductKey = RegionalMessageStatus;
            }
            else if (licenseName.Equals("RPS"))
            {
                licenseProductKey = RPSMessageStatus;
            }
            else if (licenseName.Equals("ISM"))
            {
                licenseProductKey = ISMMessageStatus;
            }

            SaveRegistryLicenseMessage(licenseProductKey, status.ToString(), hostName);
        }

        public void SaveISMProductStartDayLicenseMessage(string startDay, string hostName)
        {
            string licenseProductKey = ISMLicenseStartDay;
            SaveRegistryLicenseMessage(licenseProductKey, startDay, hostName);
        }

        public void SaveISMProductEndDateLicenseMessage(string endDay, string hostName)
        {
            string licenseProductKey = ISMLicenseEndDate;
            SaveRegistryLicenseMessage(licenseProductKey, endDay, hostName);
        }

        public void SaveISMProductReSendPlanLicenseMessage(string sendPlan, string hostName)
        {
            string licenseProductKey = ISMLicenseResendPlan;
            SaveRegistryLicenseMessage(licenseProductKey, sendPlan, hostName);
        }

        public void SaveISMProductResendNumberDayLicenseMessage(string resendNumberDay, string hostName)
        {
            string licenseProductKey = ISMLicenseResendNumberDay;
            SaveRegistryLicenseMessage(licenseProductKey, resendNumberDay, hostName);
        }


        /// <summary>
        /// Writes one value under the TrsLicenseNotification key, inside a subkey named after the
        /// host, creating either key if it is missing. The registry is saved only when the value is
        /// new or has changed. For example, saving "True" over a stored "True" writes nothing.
        /// </summary>
        public void SaveRegistryLicenseMessage(string notificationLicenseStatusKey, string saveValue, string hostName)
        {
            IRegistry registry = GetRegistryFactory().CreateRegistry(NotificationLicenseKey);
            IRegistryKey parentKey = registry.System.OpenSubKey(TrsLicenseNotification, false);
            if (parentKey == null)
            {
                parentKey = registry.System.CreateSubKey(TrsLicenseNotification);
            }

            IRegistryKey localRegistryKey = parentKey.OpenSubKey(hostName, false);
            if (localRegistryKey == null)
            {
                localRegistryKey = parentKey.CreateSubKey(hostName);
            }

            // GetValue may return null, and the null-conditional turns that into a null string, so
            // an absent value counts the same as an empty one.
            var localStatus = localRegistryKey.GetValue(notificationLicenseStatusKey)?.ToString();
            if (string.IsNullOrEmpty(localStatus))
            {
                localRegistryKey.SetValue(notificationLicenseStatusKey, saveValue.ToString());
                registry.Save();
                return;
            }

            if (localStatus != saveValue.ToString())
            {
                localRegistryKey.SetValue(notificationLicenseStatusKey, saveValue.ToString());
                registry.Save();
            }
        }

        /// <summary>
        /// Read counterpart of SaveProductStatusLicenseMessage; it uses the same case-sensitive
        /// name mapping and the same empty-name fallback.
        /// </summary>
        public string GetProductStatusLicenseMessage(string licenseName, string hostName)
        {
            string licenseProductKey = "";
            if (licenseName.Equals("eCTDXPress"))
            {
                licenseProductKey = XPMessageStatus;
            }
            else if (licenseName.Equals("Viewer"))
            {
                licenseProductKey = ViewerMessageStatus;
            }
            else if (licenseName.Equals("Regional"))
            {
                licenseProductKey = RegionalMessageStatus;
            }
            else if (licenseName.Equals("RPS"))
            {
                licenseProductKey = RPSMessageStatus;
            }
            else if (licenseName.Equals("ISM"))
            {
                licenseProductKey = ISMMessageStatus;
            }
            return GetRegistryValueLicenseMessage(licenseProductKey, hostName);
        }

        public string GetISMProductEndDayLicenseMessage(string hostName)
        {
            string licenseProductKey = ISMLicenseEndDate;
            return GetRegistryValueLicenseMessage(licenseProductKey, hostName);
        }

        public string GetISMProductStartDayLicenseMessage(string hostName)
        {
            string licenseProductKey = ISMLicenseStartDay;
            return GetRegistryValueLicenseMessage(licenseProductKey, hostName);
        }

        public string GetISMProductSendPlanLicenseMessage(string hostName)
        {
            string licenseProductKey = ISMLicenseResendPlan;
            return GetRegistryValueLicenseMessage(licenseProductKey, hostName);
        }

        public string GetISMProductResendNumberDayNotificationLicenseMessage(string hostName)
        {
            string licenseProductKey = ISMLicenseResendNumberDay;
            return GetRegistryValueLicenseMessage(licenseProductKey, hostName);
        }

        /// <summary>
        /// Follows the same key path as SaveRegistryLicenseMessage and creates missing keys without
        /// calling Save. It returns null when the host has no value under that name.
        /// </summary>
        public string GetRegistryValueLicenseMessage(string notificationLicenseStatusKey, string hostName)
        {

            IRegistry registry = GetRegistryFactory().CreateRegistry(NotificationLicenseKey);
            IRegistryKey parentKey = registry.System.OpenSubKey(TrsLicenseNotification, false);
            if (parentKey == null)
            {
                parentKey = registry.System.CreateSubKey(TrsLicenseNotification);
            }

            IRegistryKey localRegistryKey = parentKey.OpenSubKey(hostName, false);
            if (localRegistryKey == null)
            {
                localRegistryKey = parentKey.CreateSubKey(hostName);
            }

            return localRegistryKey.GetValue(notificationLicenseStatusKey)?.ToString();
        }
        /// <summary>
        /// Clears only the message-service and property-service factories, so methods that call
        /// either one can't be used on this instance after disposal.
        /// </summary>
        public void Dispose()
        {
            NotificationMessageService = null;
            GetPropertyService = null;
        }
        #endregion

        #region Sub classes
        public enum ProcessType
        {
            NewComment,
            ReplyComment,
            EditComment
        }
        #endregion


    }
}
