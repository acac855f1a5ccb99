/*
 * Service contract for EctdFoldernode records: add, update, delete and find by long key, and a
 * batch add that takes a list and returns an array of nullable longs. It also has single-node
 * lookups by node group, with or without a template node id, and DataSet queries by application or
 * template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBFolderNodeService : IDBService
    {
        long?[] AddFolderNodes(IList<EctdFoldernode> folderNodes);
        long? AddNew(EctdFoldernode param);
        long? Delete(long param);
        EctdFoldernode Find(long param);
        DataSet GetFolderNodes(bool includeParent, long applicationId);
        EctdFoldernode GetFolderNodesByNodeGroupAndTemplateNode(long nodeGroupKey, string templateNodeId);
        DataSet GetFolderNodesIncludePrimary(bool includeParent, long applicationId);
        EctdFoldernode GetFolderNodesbyNodeGroup(long nodeGroupKey);
        DataSet GetFolderNodesbyTemplate(long applicationId, string templateNodeId);
        long? Update(EctdFoldernode param);
    }
}
