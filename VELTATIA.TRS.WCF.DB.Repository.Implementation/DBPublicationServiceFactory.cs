using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Represents a Publication Service Factory.
    /// </summary>
    public class DBPublicationServiceFactory : DBBaseFactory<IDBPublicationService>,
        IDBPublicationServiceFactory
    {
    }
}
