/*
 * Pushes messages to one SignalR client through the injected hub context, and checks whether a
 * connection id appears in the hub's static cancel registry.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Business
{
    public class MessageBusiness : IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly IHubContext<MessageHub> _messageHubContext;
        public MessageBusiness(IHubContext<MessageHub> messageHubContext)
        {
            _messageHubContext = messageHubContext;
        }

        public void SendMessageToClient(string connectionId, MessageModel messageModel, string clientEvent = "PushToUser")
        {
            // Task.WaitAll blocks the caller until the send finishes, so a failed send surfaces
            // here as an AggregateException.
            Task.WaitAll(_messageHubContext.Clients.Client(connectionId).SendAsync(clientEvent, messageModel));
        }

        #region CancelRequest
        public bool CheckClientIsCancel(string connectionId)
        {
            // Returns true when at least one cancel entry exists for this id; an empty result
            // means no cancel.
            return MessageHub.CancelConnections.GetConnections(connectionId).Count() > 0;
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
        }
        #endregion
    }
}
