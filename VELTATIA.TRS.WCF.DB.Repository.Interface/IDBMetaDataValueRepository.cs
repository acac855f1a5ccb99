/*
 * Extends IRepository<VelvovoMetadatavalue> with two DataSet reads keyed by a metadata name string
 * and two parameterless product name lists.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBMetaDataValueRepository : IDBAccess, IDisposable, IRepository<VelvovoMetadatavalue>
    {
        DataSet GetForExplorer(string metadataName);
        DataSet GetAllProductNames();
        DataSet GetAllDrugProductNames();
        DataSet SelectByMetadataName(string metadataName);
    }
}
