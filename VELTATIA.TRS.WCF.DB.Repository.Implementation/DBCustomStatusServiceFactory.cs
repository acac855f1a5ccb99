using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds nothing; channel creation is inherited from DBBaseFactory.
    /// </summary>
    public class DBCustomStatusServiceFactory : DBBaseFactory<IDBCustomStatusService>, IDBCustomStatusServiceFactory
    {
    }
}
