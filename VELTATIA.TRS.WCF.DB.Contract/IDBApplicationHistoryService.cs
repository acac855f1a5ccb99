/*
 * Service contract made of IDBService plus IApplicationHistoryDBAccess, with no members of its
 * own.
 */
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBApplicationHistoryService : IDBService, IApplicationHistoryDBAccess
    {
    }
}
