/*
 * Cached checksum store with key-based CRUD over VelvovoCachedchecksum, referenced through the DO
 * alias, plus a lookup by dmsRenditionKey.
 */
using System;
using VELTATIA.TRS.WCF.DB.Objects;
using DO = VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ICachedChecksumDBAccess
    {
        Nullable<long> AddNew(DO.VelvovoCachedchecksum param);
        DO.VelvovoCachedchecksum Find(long param);
        Nullable<long> Update(DO.VelvovoCachedchecksum param);
        Nullable<long> Delete(long param);
        DO.VelvovoCachedchecksum GetCachedChecksumByRenditionKey(long dmsRenditionKey);
    }
}
