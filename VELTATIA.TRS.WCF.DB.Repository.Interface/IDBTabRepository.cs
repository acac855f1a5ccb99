/*
 * Declares tab data access. Insert and update of IpubTab return nullable keys, delete goes by key,
 * and one DataSet is read per user.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBTabRepository : IDBAccess, IDisposable
    {
        long? AddNew(IpubTab param);
        long? Delete(long param);
        DataSet GetDataSet(long userId);
        long? Update(IpubTab param);
    }
}
