using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.NoticationMessage;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Core.Services
{
    public class NoticationService : System.IDisposable
    {
        public const string JOB_STATUS = "Job Status";

        protected IHubContext<MessageHub> HubContext;
        /// <summary>
        /// Used to log all the messages to the file
        /// </summary>
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<INotificationMessage> NotificationMessageService { get; set; }

        protected IServiceHelper ServiceHelper { get; set; }

        public NoticationService(IServiceHelper serviceHelper, IHubContext<MessageHub> hubContext)
        {
            this.ServiceHelper = serviceHelper;
            this.HubContext = hubContext;
        }

        /// <summary>
        /// insert Notication Message to DB
        /// </summary>
        /// <param name="notificationModel"></param>
        /// <returns></returns>
        public async Task<long> AddNoticationMessage(NotificationMessageModel notificationModel)
        {
            // A fresh message instance comes from the factory on every call.
            var notificationService = this.NotificationMessageService();
            try
            {
                notificationModel.ToDataModel(notificationService, notificationModel);
                notificationService.InsertDb();
                // The audit entry is written only when a user is logged in; background callers
                // skip it.
                if (ServiceHelper.LoginService.User != null)
                {
                    this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.ServiceHelper.LoginService.User.ID, KnownActions.Create, "AuditTrail.NotificationMessage.Created.1", notificationService.DataModel.UserName));
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddNoticationMessage: " + ex.Message);
            }
            // The work above is synchronous; the await only wraps the result in a task.
            return await Task.FromResult(notificationService.DataModel.NotificationMessageKey);
        }

        /// <summary>
        /// Gets NotificationMessageModel
        /// </summary>
        /// <param name="userName">corresponding user name</param>
        /// <param name="message">information about jobs</param>
        /// <param name="notificationType">type of job. Currently only 3 types of jobs supported</param>
        /// <returns></returns>
        public async Task<NotificationMessageModel> ToNotificationModel(string userName, string message, int notificationType)
        {
            var notificationModel = new NotificationMessageModel();
            try
            {
                notificationModel.UserName = userName ?? string.Empty;
                notificationModel.Message = message ?? string.Empty;
                notificationModel.MessageType = notificationType;
                // New notifications always start unread.
                notificationModel.IsRead = 0;
            }
            catch (Exception ex)
            {
                Log.Error("ToNotificationModel: " + ex.Message);
            }
            return await Task.FromResult(notificationModel);
        }

        /// <summary>
        /// Sends private messages to the client.
        /// </summary>
        /// <param name="messageModel">The message model.</param>
        public async Task SendPrivateMessage(MessageModel messageModel)
        {
            // Delivers to every connection that SignalR maps to this user name, not to a single
            // connection.
            await HubContext.Clients.User(messageModel.UserName).SendAsync("NotificationCenter", messageModel);
        }

        /// <summary>
        /// Sends messages to the clients that are in the client group.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public Task SendMessageToGroup(string groupName, string message)
        {
            return HubContext.Clients.Group(groupName).SendAsync("Send", new MessageModel() { Message = message });
        }

        /// <summary>
        /// Adds the specified connection id to the client group.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <param name="connectionId">The connection id.</param>
        public async Task AddToGroup(string groupName, string connectionId)
        {
            await HubContext.Groups.AddToGroupAsync(connectionId, groupName);

            // The group join notice is sent after the add, so the joining connection also receives
            // it.
            await HubContext.Clients.Group(groupName).SendAsync("Send", connectionId + " has joined the group " + groupName + ".");
        }

        /// <summary>
        /// Removes the specified connection id from the client group.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <param name="connectionId">The connection id.</param>
        public async Task RemoveFromGroup(string groupName, string connectionId)
        {
            await HubContext.Groups.RemoveFromGroupAsync(connectionId, groupName);

            // Sent after removal, so the departing connection does not get its own leave notice.
            await HubContext.Clients.Group(groupName).SendAsync("Send", connectionId + " has left the group " + groupName + ".");
        }

        public async Task NotifyPrivilegesChange(string username, long productId)
        {
            // A logged-in user is required; the sender's name is taken from User.Name.
            IUser user = ServiceHelper.LoginService.User;
            await HubContext.Clients.User(username).SendAsync("PrivilegesChanges", productId, user.Name);
        }

        /// <summary>
        /// A change of group membership, which may change the user's privileges on every product,
        /// so none is named (0).
        /// </summary>
        public Task NotifyPrivilegesChange(string username)
        {
            return NotifyPrivilegesChange(username, 0);
        }

        public async Task NotifyReportPrivilegesChange(string username)
        {
            IUser user = ServiceHelper.LoginService.User;
            await HubContext.Clients.User(username).SendAsync("ReportPrivilegesChanges", user.Name);
        }

        /// <summary>
        /// Clears references only; later calls on this instance will hit nulls.
        /// </summary>
        public void Dispose()
        {
            ServiceHelper = null;
            NotificationMessageService = null;
            HubContext = null;
        }
    }
}
