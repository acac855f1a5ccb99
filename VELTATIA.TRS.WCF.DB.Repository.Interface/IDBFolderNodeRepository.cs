/*
 * Adds to the EctdFoldernode repository a batch insert and single-node finds by node group, with
 * or without a template node id. It also adds DataSet reads per submission, per application with
 * include flags, and per template or parent template node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBFolderNodeRepository : IDBAccess, IDisposable, IRepository<EctdFoldernode>
    {
        /// <summary>
        /// Returns an array of nullable keys, so any element may be null.
        /// </summary>
        long?[] AddFolderNodes(IList<EctdFoldernode> folderNodes);
        EctdFoldernode GetFolderNodesByNodeGroupAndTemplateNode(long nodeGroupKey, string templateNodeId);
        EctdFoldernode GetFolderNodesbyNodeGroup(long nodeGroupKey);
        DataSet GetFolderNodesbySubmission(long submissionKey);
        DataSet GetFolderNodes(bool includeParent, long applicationId);
        DataSet GetFolderNodesIncludePrimary(bool includeParent, long applicationId);
        DataSet GetFolderNodesbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetFolderNodesbyTemplate(long applicationId, string templateNodeId);
    }
}
