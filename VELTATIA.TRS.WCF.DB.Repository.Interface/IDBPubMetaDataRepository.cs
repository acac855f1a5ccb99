/*
 * Extends IRepository<IpubMetadata> with two DataSet reads, one by a long entry key and one by a
 * metadata name string.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBPubMetaDataRepository : IDBAccess, IDisposable, IRepository<IpubMetadata>
    {
        DataSet GetMetaDataByEntryKey(long entryKey);
        DataSet GetMetaDataByName(string metaDataName);
    }
}
