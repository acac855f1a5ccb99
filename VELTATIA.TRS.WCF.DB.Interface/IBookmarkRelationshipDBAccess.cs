/*
 * Bookmark relationships can only be added or deleted as whole LmBookmarkrelationship objects, and
 * each call returns Nullable<long>.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IBookmarkRelationshipDBAccess
    {
        Nullable<long> AddNew(LmBookmarkrelationship param);
        Nullable<long> DeleteDbObject(LmBookmarkrelationship param);
    }
}
