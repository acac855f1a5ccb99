/*
 * Declares EctdLeafnodehistory access with one AddNew and two DataSet reads, one by leaf node key
 * and one by application id. It has no update or delete.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBLeafNodeHistoryRepository : IDBAccess, IDisposable
    {
        long? AddNew(EctdLeafnodehistory param);
        DataSet GetLeafNodesHistory(long leafNodeKey);
        DataSet GetHistoryLeafListByAppId(long applicationId);
    }
}
