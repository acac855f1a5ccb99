using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// DBObjectTreeServiceFactory class inherited from DBBaseFactory class
    /// </summary>
    public class DBObjectTreeServiceFactory : DBBaseFactory<IDBObjectTreeService>, IDBObjectTreeServiceFactory
    {
    }
}
