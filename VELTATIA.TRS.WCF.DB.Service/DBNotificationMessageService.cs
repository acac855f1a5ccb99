using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBNotificationMessageService served in process by NotificationMessageDBAccess.
    /// </summary>
    public class DBNotificationMessageService : NotificationMessageDBAccess, IDBNotificationMessageService
    {
    }
}
