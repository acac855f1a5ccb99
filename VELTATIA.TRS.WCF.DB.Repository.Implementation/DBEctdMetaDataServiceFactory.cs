/*
 * Binds the generic base factory to the metadata service contract and adds no members of its own.
 */
#region User Defined Namespaces
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
#endregion


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBEctdMetaDataServiceFactory : DBBaseFactory<IDBEctdMetaDataService>, IDBEctdMetaDataServiceFactory
    {
    }
}
