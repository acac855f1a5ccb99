/*
 * Declares no members; its behaviour for IDBNodeGroupService is inherited from DBBaseFactory.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBNodeGroupServiceFactory : DBBaseFactory<IDBNodeGroupService>, IDBNodeGroupServiceFactory
    {
    }
}
