/*
 * Adds nothing of its own: it specialises DBBaseFactory for the bookmark-relationship service
 * contract and its factory interface.
 */
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBBookmarkRelationshipServiceFactory : DBBaseFactory<IDBBookmarkRelationshipService>, IDBBookmarkRelationshipServiceFactory
    {

    }
}
