using System.ServiceModel;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds no members. All channel creation comes from DBBaseFactory, closed over
    /// IDBTocContentService.
    /// </summary>
    public class DBTocContentServiceFactory : DBBaseFactory<IDBTocContentService>, IDBTocContentServiceFactory
    {
    }
}
