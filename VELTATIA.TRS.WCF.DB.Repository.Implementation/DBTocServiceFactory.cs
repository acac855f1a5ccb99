using System.ServiceModel;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds no members. All channel creation comes from DBBaseFactory, closed over IDBTocService.
    /// </summary>
    public class DBTocServiceFactory : DBBaseFactory<IDBTocService>, IDBTocServiceFactory
    {
    }
}
