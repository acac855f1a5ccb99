using System.ServiceModel;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds no members. All channel creation comes from DBBaseFactory, closed over
    /// IDBTemplateMappingService.
    /// </summary>
    public class DBTemplateMappingServiceFactory : DBBaseFactory<IDBTemplateMappingService>, IDBTemplateMappingServiceFactory
    {
    }
}
