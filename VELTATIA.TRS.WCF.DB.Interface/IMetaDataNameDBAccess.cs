/*
 * Declares keyed access to VelvovoMetadataname records, a count of all rows as an Int32, all rows
 * as a DataSet, and a lookup by name.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IMetaDataNameDBAccess
    {
        Nullable<long> AddNew(VelvovoMetadataname param);
        Nullable<long> Delete(long param);
        VelvovoMetadataname Find(long param);
        Nullable<long> Update(VelvovoMetadataname param);
        Int32 CountAll();
        DataSet RetrieveAll();
        /// <summary>
        /// Returns a single record for the given name, whereas RetrieveAll returns a DataSet.
        /// </summary>
        VelvovoMetadataname GetMetadatasbyName(string metadataName);
    }
}
