using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBSubPubMappingServiceFactory : DBBaseFactory<IDBSubPubMappingService>, IDBSubPubMappingServiceFactory
    {
    }
}
