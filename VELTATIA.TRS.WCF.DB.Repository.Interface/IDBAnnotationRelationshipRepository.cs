/*
 * Disposable contract that only adds or deletes LmAnnotationrelationship records; deletion takes
 * the whole record, not a key.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAnnotationRelationshipRepository : IDBAccess, IDisposable
    {
        long? AddNew(LmAnnotationrelationship param);
        long? DeleteDbObject(LmAnnotationrelationship param);
    }
}
