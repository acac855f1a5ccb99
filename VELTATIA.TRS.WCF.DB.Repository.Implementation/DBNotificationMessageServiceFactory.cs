using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBNotificationMessageServiceFactory : DBBaseFactory<IDBNotificationMessageService>, IDBNotificationMessageServiceFactory
    {
    }

}
