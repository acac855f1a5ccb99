using VELTATIA.TRS.Common.Logging;
using VELTATIA.DRALEVO.WCF.DB.Contract;
using VELTATIA.DRALEVO.WCF.DB.Repository.Interface;

namespace VELTATIA.DRALEVO.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// This class is empty: channel creation comes entirely from DBBaseFactory for this contract.
    /// </summary>
    public class DBBookmarkRelationshipServiceFactory : DBBaseFactory<IDBBookmarkRelationshipService>, IDBBookmarkRelationshipServiceFactory
    {

    }
}
