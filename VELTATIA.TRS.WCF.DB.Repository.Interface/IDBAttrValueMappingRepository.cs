/*
 * Declares writes and DataSet lookups for VelvovoAttrvaluemapping rows. The writes return nullable
 * longs. The lookups filter by map key alone or by value key, map key and both value strings.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAttrValueMappingRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoAttrvaluemapping param);
        long? Update(VelvovoAttrvaluemapping param);
        long? Delete(long param);
        DataSet GetAllAttributeValueMappings();
        DataSet GetAllAttributeMappingsByMapkey(long mapKey);
        DataSet GetAllAttributeValueMappingsByKeyAndValue(long valueKey, long mapKey, string velvovoValue, string dmsValue);
    }
}
