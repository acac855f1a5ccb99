using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// All behaviour is inherited. The type exists so a container can register a factory against
    /// this contract's own interface.
    /// </summary>
    public class DBAttrMappingServiceFactory : DBBaseFactory<IDBAttrMappingService>, IDBAttrMappingServiceFactory
    {
    }
}
