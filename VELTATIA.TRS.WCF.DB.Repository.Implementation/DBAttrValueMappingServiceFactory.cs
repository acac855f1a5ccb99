using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// No members of its own. It gives the value mapping contract a distinct factory type to
    /// register and inject.
    /// </summary>
    public class DBAttrValueMappingServiceFactory : DBBaseFactory<IDBAttrValueMappingService>, IDBAttrValueMappingServiceFactory
    {
    }
}
