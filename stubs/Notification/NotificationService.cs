// Stand-in for the client the viewer agents use to push alerts through the TRS web API notification
// service (host "WebAPI.Host", signed in with "Notification.UserName"/"Notification.Password"). The
// sign-in endpoint of that API is not part of this program, so the client cannot sign in: Login always
// returns false and the agents skip their alerts (they log that and go on).
using log4net;
using System;
using System.Reflection;

namespace VELTATIA.TRS.Viewer.Common.Service
{
    public class NotificationService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string _host;

        public NotificationService(string userName, string password, string host)
        {
            _host = host;
        }

        public bool Login()
        {
            Log.InfoFormat("The notification API at {0} cannot be signed in to here; alerts are not pushed.", _host);
            return false;
        }

        public void PushMessageToGroup(long groupId, string message, int notificationType, string subject, bool notifyWithEmail)
        {
            throw new InvalidOperationException("The notification API is not signed in; no alert was pushed.");
        }
    }
}
