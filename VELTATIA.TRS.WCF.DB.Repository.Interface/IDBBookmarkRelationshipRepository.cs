/*
 * Declares adding and deleting LmBookmarkrelationship rows, both by whole entity, and an existence
 * check taking both keys and a useBookmarkGroupKey flag.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBBookmarkRelationshipRepository : IDBAccess, IDisposable
    {
        long? AddNew(LmBookmarkrelationship param);
        long? DeleteDbObject(LmBookmarkrelationship param);
        bool IsExistBookmarkRelationShip(long bookmarkKey, long bookmarkGroupKey, bool useBookmarkGroupKey);
    }
}
