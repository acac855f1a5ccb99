/*
 * Declares the four keyed operations for MetadataMaster records, plus DeleteIfNotExists, which
 * takes a whole MetadataMaster record rather than a key.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IMetaDataMasterDBAccess
    {
        Int64? AddNew(MetadataMaster param);
        Int64? Delete(Int64 param);
        MetadataMaster Find(Int64 param);
        Int64? Update(MetadataMaster param);
        Int64? DeleteIfNotExists(MetadataMaster metadata);
    }
}
