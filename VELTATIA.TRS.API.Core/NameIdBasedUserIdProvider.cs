/*
 * Gives SignalR each connection's nameid claim as its user id, or null when absent.
 */
using Microsoft.AspNetCore.SignalR;

namespace VELTATIA.TRS.API.Core
{
    public class NameIdBasedUserIdProvider : IUserIdProvider
    {
        public virtual string GetUserId(HubConnectionContext connection)
        {
            return connection.User?.FindFirst("nameid")?.Value;
        }
    }
}
