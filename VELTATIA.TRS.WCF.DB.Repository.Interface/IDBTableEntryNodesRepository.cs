/*
 * Declares table-entry node data access. Insert and update of IpubTableentrynode return nullable
 * longs, delete goes by key, and DataSet reads return all nodes or those of one table node.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBTableEntryNodesRepository : IDBAccess, IDisposable
    {
        long? AddNew(IpubTableentrynode param);
        long? Delete(long param);
        DataSet GetTableEntryNodes();
        DataSet GetTableEntryNodesByTableNode(long tableNode);
        long? Update(IpubTableentrynode param);
    }
}
