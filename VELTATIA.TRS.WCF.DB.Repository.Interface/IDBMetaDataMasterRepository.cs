/*
 * Extends IRepository<MetadataMaster> with a by-name read, an update of the hidden flag and value
 * by key, and a conditional DeleteIfNotExists.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBMetaDataMasterRepository : IDBAccess, IDisposable, IRepository<MetadataMaster>
    {
        DataSet RetrieveMetadatabyName(string metadataName);
        long? UpdateMetadataById(bool isHidden, string metadataValue, long metadataKey);
        long? DeleteIfNotExists(MetadataMaster metadata);
    }
}
