/*
 * Builds publication node objects from stored rows and decides where a newly added node goes: its
 * sort order among siblings and the volume it belongs to. When the nearby volumes are locked or
 * grouped, it picks another volume or creates one. It also sends batches of nodes to the node
 * repository, copies the database keys back onto them and, when asked, writes audit-trail entries.
 * Services arrive from the container as factory delegates; the repository and document service are
 * fetched on first use and cached, while the other factories are called again at each use.
 * SetVolAndSortOrder hands locked or grouped child placement to PlaceInUnlockedVolume, and the
 * collection BulkInsertDb relies on UpdateNodeIDs pairing returned rows with nodes by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using Unity;

using VELTATIA.TRS.Pub.Region.Core.Base;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Nodes
{
    public class PubNodeHelper : IPubNodeHelper
    {
        #region Local Variables

        /// <summary>
        /// Filled from GetDBNodeRepository the first time DBNodeRepository is read, then reused.
        /// </summary>
        private IDBNodeRepository _dbNodeRepository;
        private IDocument _document;

        #endregion

        #region Dependency Injection Properties

        [Dependency]
        public Func<IDBNodeRepository> GetDBNodeRepository { get; set; }

        /// <summary>
        /// Calls the factory once and keeps the result; stays null while no factory has been
        /// injected.
        /// </summary>
        protected IDBNodeRepository DBNodeRepository
        {
            get
            {
                if (_dbNodeRepository == null && GetDBNodeRepository != null)
                {
                    _dbNodeRepository = GetDBNodeRepository();
                }
                return _dbNodeRepository;
            }
        }

        /// <summary>
        /// Each use of these factories calls them again; nothing in this class caches their
        /// results.
        /// </summary>
        [Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }

        [Dependency]
        public Func<IOutlineNode> GetOutlineNodeService { get; set; }

        [Dependency]
        public Func<IDocumentNode> GetDocumentNodeService { get; set; }

        [Dependency]
        public Func<IPublication> GetPublication { get; set; }

        [Dependency]
        public Func<IDocument> GetDocument { get; set; }

        /// <summary>
        /// Same lazy caching as DBNodeRepository, for the document service.
        /// </summary>
        private IDocument Document
        {
            get { if (_document == null && GetDocument != null) _document = GetDocument(); return _document; }
        }

        [Dependency]
        public Func<IVolume> GetVolume { get; set; }

        #endregion

        #region IPubNodeHelper Members

        /// <summary>
        /// Loads the row for a key and wraps it in a document or outline node object chosen by its
        /// Type. It returns null when the key is not found or the type is neither. The publication
        /// is opened from the row's publication key and the document is looked up by the
        /// reference-object key. The volume is resolved only when the publication's volumes are
        /// non-empty and form a VolumeCollection; otherwise Volume is left unset. The row itself
        /// becomes the node's DataModel.
        /// </summary>
        public IPubNode GetNode(long nodekey)
        {
            var pubNode = DBNodeRepository.Find(nodekey);
            if (pubNode == null) return null;

            if (pubNode.Type == (long)PubNodeTypeEnum.DocumentNode)
            {
                var docNode = GetDocumentNodeService();
                docNode.Publication = GetPublication().Open(Convert.ToInt64(pubNode.PublicationKey), null);
                docNode.Document = Document.GetDocument(Convert.ToInt64(pubNode.ReferenceObjectKey));
                if (docNode.Publication.Volumes != null && docNode.Publication.Volumes.Count > 0)
                {
                    var v = docNode.Publication.Volumes as VolumeCollection;
                    if (v != null) docNode.Volume = v.GetVolume(Convert.ToInt64(pubNode.VolumeKey));
                }
                docNode.DataModel = pubNode;
                return docNode;
            }
            else if (pubNode.Type == (long)PubNodeTypeEnum.OutlineNode)
            {
                // Same wiring as the document branch, but on an object from the outline node
                // service.
                var outlineNode = GetOutlineNodeService();
                outlineNode.Publication = GetPublication().Open(Convert.ToInt64(pubNode.PublicationKey), null);
                outlineNode.Document = Document.GetDocument(Convert.ToInt64(pubNode.ReferenceObjectKey));
                outlineNode.Document = Document.GetDocument(Convert.ToInt64(pubNode.ReferenceObjectKey));
                if (outlineNode.Publication.Volumes != null && outlineNode.Publication.Volumes.Count > 0)
                {
                    var v = outlineNode.Publication.Volumes as VolumeCollection;
                    if (v != null) outlineNode.Volume = v.GetVolume(Convert.ToInt64(pubNode.VolumeKey));
                }
                outlineNode.DataModel = pubNode;
                return outlineNode;
            }
            return null;
        }

        /// <summary>
        /// Sets SortOrder and Volume on nodeAdding relative to targetNode and returns the node,
        /// with its final volume passed out. A null target means the publication root, always as a
        /// child; if no publication is open, both results are null. As a child, the node goes after
        /// the last child in that child's volume. As a sibling, it goes between the target and its
        /// next sibling.
        /// </summary>
        public IPubNode SetVolAndSortOrder(bool addAsChild,
                                           IPubNode targetNode,
                                           IPubNode nodeAdding,
                                           out IVolume volume)
        {
            if (targetNode == null)
            {
                if (GetPublicationController().Publication == null)
                {
                    volume = null;
                    return null;
                }
                targetNode = GetPublicationController().Publication.RootNode;
                addAsChild = true;
            }
            var lastChildNode = targetNode.LastChildNode;
            var publication = targetNode.Publication;
            // The target's last child, if any, supplies the starting volume; without a volume a
            // default one is created with its table.
            volume = lastChildNode != null ? lastChildNode.Volume : null;
            if (volume == null)
            {
                volume = GetVolume().CreateDefaultVolume(publication);
                volume.CreateVolumeTable();
            }
            if (addAsChild)
            {
                // The first child of an empty target gets sort order 1 in the starting volume.
                if (targetNode.ChildNodes == null || targetNode.ChildNodes.Count == 0)
                {
                    nodeAdding.SortOrder = 1;
                    nodeAdding.Volume = volume;
                }
                else
                {
                    // Appends after the last child, so a last child at 7 gives 8. If the children
                    // are not a PubNodeCollection, SortOrder keeps its old value but the volume is
                    // still set.
                    if (!volume.IsLockedOrGrouped)
                    {
                        var nodes = targetNode.ChildNodes as PubNodeCollection;
                        if (nodes != null) nodeAdding.SortOrder = nodes.GetLast().SortOrder + 1;
                        nodeAdding.Volume = volume;
                    }
                    else
                    {
                        // A locked or grouped volume cannot take the node, so an earlier position
                        // in an unlocked volume is looked for.
                        nodeAdding = PlaceInUnlockedVolume(nodeAdding, targetNode);
                    }
                }
            }
            else
            {
                // Taking the midpoint leaves existing orders untouched: 4 and 6 give 5. With no
                // next sibling, the node goes one past the target.
                if (targetNode.NextSibling != null)
                {
                    nodeAdding.SortOrder = (targetNode.SortOrder + targetNode.NextSibling.SortOrder) / 2;
                }
                else
                {
                    nodeAdding.SortOrder = targetNode.SortOrder + 1;
                }
                // If the volume is locked or grouped, the node reuses the next sibling's volume
                // when that one is free. Otherwise a new volume is created and stored at the end
                // of the publication.
                if (volume.IsLockedOrGrouped)
                {
                    if (targetNode.NextSibling != null && !targetNode.NextSibling.Volume.IsLockedOrGrouped)
                    {
                        nodeAdding.Volume = targetNode.NextSibling.Volume;
                    }
                    else
                    {
                        // The new volume is numbered one past the last volume, so 3 follows 2. It
                        // is added to the publication only when the volumes form a
                        // VolumeCollection. It is then inserted, given its table and updated, and
                        // the publication is saved after that.
                        volume = GetVolume();
                        volume.Publication = publication;
                        volume.MasterPage = publication.MasterPage;
                        var volumes = publication.Volumes as VolumeCollection;
                        if (volumes != null)
                        {
                            volume.SortOrder = volumes.GetLast().SortOrder + 1;
                            volumes.Add(volume);
                        }
                        volume.InsertDb();
                        volume.CreateVolumeTable();
                        volume.UpdateDb();
                        publication.UpdateDb();
                        nodeAdding.Volume = volume;
                    }
                }
                else
                {
                    nodeAdding.Volume = volume;
                }
            }
            // The out value reports where the node ended up, which can differ from the starting
            // volume; after PlaceInUnlockedVolume it is whatever volume the node then holds.
            volume = nodeAdding.Volume;
            return nodeAdding;
        }

        /// <summary>
        /// Walks back from the node before the last child to the nearest node whose volume is
        /// neither locked nor grouped. The new node goes halfway between that node and its next
        /// sibling. If the last child has no previous node, or the first child's volume is locked
        /// or grouped, the node goes before the first child instead, at half its order (4 gives 2),
        /// in the target's volume. If the walk finds nothing, the node keeps its own values.
        /// </summary>
        IPubNode PlaceInUnlockedVolume(IPubNode addingNode, IPubNode targetNode)
        {
            // dx records that the first-child placement was used; it also stops the walk below and
            // skips the midpoint step.
            bool dx = false;
            IPubNode pNode = null;
            var nodes = targetNode.ChildNodes as PubNodeCollection;
            if (nodes != null) pNode = nodes.GetLast().PreviousNode;
            if (pNode == null || nodes[0].Volume.IsLockedOrGrouped)
            {
                if (nodes != null) addingNode.SortOrder = nodes[0].SortOrder / 2;
                addingNode.Volume = targetNode.Volume;
                dx = true;
            }
            while (pNode != null && (pNode.Volume.IsLockedOrGrouped && !dx))
            {
                pNode = pNode.PreviousNode;
            }
            if (!dx)
            {
                if (pNode != null)
                {
                    addingNode.SortOrder = (pNode.NextSibling.SortOrder + pNode.SortOrder) / 2;
                    addingNode.Volume = pNode.Volume;
                }
            }
            return addingNode;
        }

        /// <summary>
        /// Turns the collection into a hierarchical hashtable and inserts every level under
        /// parentNode's ID in one repository call. The returned keys are then copied onto the
        /// nodes. If the list is not a PubNodeCollection, a null hierarchy is passed and no audit
        /// entries are written.
        /// </summary>
        public void BulkInsertDb(ref SortedList nodesToInsert, IPubNode parentNode, bool logAuditTrail)
        {
            HierarchalHashtableCollection nodesIniital = null;
            PubNodeCollection nodesTemp = nodesToInsert as PubNodeCollection;
            if (nodesTemp != null) nodesIniital = nodesTemp.ToHierarchalHashtable();
            var result = DBNodeRepository.BulkInsertNodesMultiLevels(parentNode.ID, nodesIniital);
            nodesIniital = result as HierarchalHashtableCollection;
            UpdateNodeIDs(ref nodesToInsert, nodesIniital);
            if (logAuditTrail)
            {
                if (nodesTemp != null) nodesTemp.LogInsertAuditTrail();
            }
        }

        /// <summary>
        /// Pairs each node with the returned hashtable at the same index and sets its ID from the
        /// NodeKey entry. It then recurses into the node's children and the hashtable's Children.
        /// This depends on the result keeping the same order and nesting as the input, since
        /// nothing is matched by key.
        /// </summary>
        void UpdateNodeIDs(ref SortedList nodesToInsert, CollectionBase insertedNodes)
        {
            for (int i = 0; i < nodesToInsert.Count; i++)
            {
                IPubNode pnode = null;
                PubNodeCollection nnodes = nodesToInsert as PubNodeCollection;
                if (nnodes != null) pnode = nnodes[i];
                HierarchalHashtable hhtable = null;
                HierarchalHashtableCollection hhht = insertedNodes as HierarchalHashtableCollection;
                if (hhht != null) hhtable = hhht[i];
                if (pnode != null)
                {
                    // The cast unboxes, so NodeKey must hold a boxed long.
                    pnode.ID = (long)hhtable["NodeKey"];
                    if (pnode.ChildNodes != null && pnode.ChildNodes.Count > 0)
                    {
                        var nnode = pnode.ChildNodes;
                        if (hhtable != null) UpdateNodeIDs(ref nnode, hhtable.Children);
                    }
                }
            }
        }

        /// <summary>
        /// Each node rebuilds its DataModel before the rows are inserted under parentNode in one
        /// call. The returned IDs are written back by position, so the i-th ID goes to the i-th
        /// node. Audit entries are logged only after all IDs are set.
        /// </summary>
        public void BulkInsertDb(ref IPubNode[] nodes, IPubNode parentNode, bool logAuditTrail)
        {
            IList<IpubNode> nodeModels = new List<IpubNode>();
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].SetDataModel();
                nodeModels.Add(nodes[i].DataModel);
            }
            var ids = DBNodeRepository.BulkInsertNodesSingleLevel(parentNode.ID, nodeModels).ToArray();
            for (int i = 0; i < ids.Length; i++)
            {
                var node = nodes[i];
                if (node != null)
                    node.ID = ids[i];
            }
            if (logAuditTrail)
            {
                foreach (var node in nodes)
                {
                    node.LogInsertAuditTrail();
                }
            }
        }

        /// <summary>
        /// Copies the hashtable into a dictionary keyed by each key's ToString and sends it in one
        /// repository call. Two keys with the same string form make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void BulkUpdateDbForVolumes(Hashtable nodesVolumeToUpdate)
        {
            IDictionary<string, object> nodesVolume = new Dictionary<string, object>();

            foreach (var key in nodesVolumeToUpdate.Keys)
            {
                nodesVolume.Add(key.ToString(), nodesVolumeToUpdate[key]);
            }
            DBNodeRepository.UpdateNodesVolumes(nodesVolume);
        }

        /// <summary>
        /// Rebuilds each node's DataModel, updates all rows in one repository call, then logs each
        /// update under the given user.
        /// </summary>
        public void BulkUpdateDb(IPubNode[] nodesToUpdate, bool logAuditTrail, string user = "")
        {
            IList<IpubNode> nodeModels = new List<IpubNode>();
            foreach (var node in nodesToUpdate)
            {
                node.SetDataModel();
                nodeModels.Add(node.DataModel);
            }
            DBNodeRepository.BulkUpdateNodesSingleLevel(nodeModels.ToArray());
            if (logAuditTrail)
            {
                foreach (var node in nodesToUpdate)
                {
                    node.LogUpdateAuditTrail(user);
                }
            }
        }

        /// <summary>
        /// The whole tree is sent as one hierarchical hashtable. If the list is not a
        /// PubNodeCollection, nothing is written or logged.
        /// </summary>
        public void BulkUpdateDb(SortedList nodesToUpdate, bool logAuditTrail, string user = "")
        {
            PubNodeCollection nodes = nodesToUpdate as PubNodeCollection;
            if (nodes != null)
            {
                var nodesHHT = nodes.ToHierarchalHashtable();
                DBNodeRepository.BulkUpdateNodesMultiLevels(nodesHHT);
            }
            if (logAuditTrail)
            {
                if (nodes != null) nodes.LogUpdateAuditTrail(user);
            }
        }

        #endregion


    }
}
