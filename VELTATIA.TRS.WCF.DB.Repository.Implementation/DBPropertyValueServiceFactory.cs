/*
 * Closes the generic channel factory base over IDBPropertyValueService, adding no members.
 */
namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;

    public class DBPropertyValueServiceFactory : DBBaseFactory<IDBPropertyValueService>,
        IDBPropertyValueServiceFactory
    {
    }
}
