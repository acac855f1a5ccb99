/*
 * Declares add, delete, find and update for IpubMetadataentRy records keyed by Int64; add, delete
 * and update return a nullable Int64.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IMetaDataEntriesDBAccess
    {
        Int64? AddNew(IpubMetadataentRy param);
        Int64? Delete(Int64 param);
        IpubMetadataentRy Find(Int64 param);
        Int64? Update(IpubMetadataentRy param);
    }
}
