/*
 * Extends IRepository<IpubNode> with full and filtered reads, report and rendition key lookups,
 * and bulk writes in single-level and multi-level forms. The single-level methods use
 * IEnumerable<IpubNode>. The multi-level ones take and return non-generic CollectionBase, so their
 * element types are not checked at compile time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBNodeRepository : IDBAccess, IDisposable, IRepository<IpubNode>
    {
        DataSet RetrieveAll();
        void UpdateNodesVolumes(IDictionary<string, object> nodes);
        long ReplaceNodes(IDictionary<long, string> param, string column);
        DataSet Query(long volumeId, string nodeTitle);
        DataSet GetAllPublicationNodeInfo(long actionCodePublished, long actionCodeModified, long publicationKey);
        DataTable GetObjectInforReport(string publication, string volume, string dms, string fileId, DateTime startDate, DateTime endDate);
        long GetDmsRenditionKeyByPubNodeKey(long nodeKey);
        void BulkUpdateNodesSingleLevel(IEnumerable<IpubNode> nodes);
        void BulkUpdateNodesMultiLevels(CollectionBase nodes);
        /// <summary>
        /// Both bulk inserts take the parent node id first. The multi-level one returns a
        /// CollectionBase, while the single-level one returns IEnumerable&lt;long&gt;.
        /// </summary>
        CollectionBase BulkInsertNodesMultiLevels(long parentNodeId, CollectionBase nodes);
        IEnumerable<long> BulkInsertNodesSingleLevel(long parentNodeId, IEnumerable<IpubNode> nodes);
    }
}
