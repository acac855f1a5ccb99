/*
 * Declares keyed access to VelvovoMetadatavalue records and three DataSet queries: the values for
 * one metadata name and two product-name lists.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IMetaDataValueDBAccess
    {
        Nullable<long> AddNew(VelvovoMetadatavalue param);
        Nullable<long> Delete(long param);
        VelvovoMetadatavalue Find(long param);
        Nullable<long> Update(VelvovoMetadatavalue param);
        DataSet SelectByMetadataName(string metadataName);
        DataSet GetAllProductNames();
        /// <summary>
        /// GetAllDrugProductNames is a separate query from GetAllProductNames, and neither takes a
        /// filter argument.
        /// </summary>
        DataSet GetAllDrugProductNames();
    }
}
