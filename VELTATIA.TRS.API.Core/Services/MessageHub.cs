using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Security;
using Microsoft.AspNetCore.SignalR;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Attributes;

namespace VELTATIA.TRS.API.Core.Services
{
    [TrsAuthorization]
    public class MessageHub : Hub<IMessageHub>
    {
        /// <summary>
        /// Static so the mapping is shared across hub instances, which are created per call.
        /// </summary>
        private static readonly ConnectionMapping<string> _connections = new ConnectionMapping<string>();

        /// <summary>
        /// Holds the connection id for the job cancellation, since we can have multiple databases in the system at any time,
        /// there will be multiple job statuses with the same id. So we need to keep track of the connection ids as well.
        /// </summary>
        public static readonly ConnectionMapping<string> CancelConnections = new ConnectionMapping<string>();

        public string GetConnectionId()
        {
            return Context.ConnectionId;
        }

        public void AddCancelConnection()
        {
            // Registers the caller so it can receive job cancellation messages.
            CancelConnections.Add(Context.ConnectionId, Context.ConnectionId);
        }

        public override Task OnConnectedAsync()
        {
            _connections.Add(Context.ConnectionId, Context.ConnectionId);
            return base.OnConnectedAsync();
        }

        /// <summary>
        /// Removes the connection from both maps so closed connections are not kept.
        /// </summary>
        public override Task OnDisconnectedAsync(System.Exception exception)
        {
            _connections.Remove(Context.ConnectionId, Context.ConnectionId);
            CancelConnections.Remove(Context.ConnectionId, Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }
}
