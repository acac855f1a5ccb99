/*
 * Fills a publication created from a template with its node tree, tables and privileges, working
 * through the ICustomObject supplied at construction. CreatePubNodes clones the publication's
 * root, walks the clone in step with the template's nodes, assigns volumes and inserts nodes into
 * the database, then rebuilds table and cover nodes and copies table entry text from the template.
 * RecurseTableEntries shares two fields between its passes: the first pass collects template
 * entries in order and the second consumes them by position, so both trees must be walked in the
 * same shape. CleanUpClone reassigns tables and volumes on an existing node chain, and
 * AssignPrivilege grants front-matter write access to the logged-in user.
 */
using System;
using System.Collections;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;

using Unity;
using Unity;
using VELTATIA.TRS.Pub.Main.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    public class CompletedPanelLogic : ICompletedPanelLogic
    {
        #region *********************
        #region ***** PROPERTIES *******
        /// <summary>
        /// Cached volume service; filled lazily by the Volume property on first access.
        /// </summary>
        private IVolume _volume;

        [Dependency]
        public Func<IVolume> GetVolumeService { get; set; }
        /// <summary>
        /// Get VolumeService
        /// </summary>
        public IVolume Volume
        {
            get
            {
                // The factory is called at most once while it yields a non-null volume; without an
                // injected factory Volume stays null.
                if (_volume == null && this.GetVolumeService != null)
                    _volume = this.GetVolumeService();
                return _volume;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IPublication, IPrivileges, IGrantedPublications> GetGrantedPublicationsByPublicationAndPrivileges { get; set; }

        [Dependency]
        public Func<IOutlineNode> GetOutlineNodeService { get; set; }
        [Dependency]
        public Func<TableEntryCollection> CreateTableEntryCollection { get; set; }
        /// <summary>
        /// My Custom object from Pub framework
        /// </summary>
        public ICustomObject CustomObject { get; }

        /// <summary>
        /// Read through CustomObject on every access, so a null custom object makes this throw.
        /// </summary>
        public IPublication Publication
        {
            get { return CustomObject.Publication; }
        }
        /// <summary>
        /// Keep the table entries of the original publication
        /// </summary>
        private ArrayList _origTableEntries = new ArrayList();
        /// <summary>
        /// Index in _origTableEntries of the next template entry to copy; advanced once per clone
        /// entry in the second pass of RecurseTableEntries, whether the copy succeeded or not.
        /// </summary>
        private int _origTableEntryCounter = 0;
        #endregion

        public CompletedPanelLogic(ICustomObject customObject)
        {
            CustomObject = customObject;
        }

        #region ***** PUBLIC METHODS *****

        /// <summary>
        /// Walks every node after the root in order. Table nodes get the publication's table with
        /// the same table and content type, or are deleted if none matches. For hybrid
        /// publications, slip, tab, node-cover-page and cover nodes are deleted, and each node is
        /// moved to a newly created default volume and saved.
        /// </summary>
        public void CleanUpClone()
        {
            IVolume volume = null;
            // Created before the walk; only hybrid publications assign it to nodes.
            volume = Volume.CreateDefaultVolume(Publication);
            for (IPubNode node = Publication.RootNode.NextNode; node != null; node = node.NextNode)
            {
                if ((node is ISlipNode || node is ITabNode || node is INodeCoverPageNode || (node is ICoverNode)) && Publication.IsHybrid)
                {
                    // delete the slip/marker
                    node.DeleteDb();
                }

                if (node is ITableNode)
                {
                    ITableNode tableNode = node as ITableNode;
                    // The lookup is keyed on the pair of table type and content type; null means
                    // the publication has no such table.
                    ITable tableObject = ((TableCollection)Publication.Tables).GetSingleTableWithTypes(tableNode.TableType, tableNode.ContentType);
                    if (tableObject != null)
                    {
                        tableNode.TableContent.Table = tableObject;
                        tableNode.TableContent.UpdateDb();
                    }
                    else
                    {
                        tableNode.DeleteDb();
                    }
                }
                if (Publication.IsHybrid)
                {
                    node.Volume = volume;
                    node.UpdateDb();
                }
            }
        }

        /// <summary>
        /// Runs in four phases: insert the cloned nodes with their volumes, collect the template's
        /// table entries, rebuild table and cover nodes against this publication's tables, then
        /// copy the template entry text into the clone's table entries. Phases one and three walk
        /// the clone and the template side by side, one node each per step.
        /// </summary>
        public void CreatePubNodes(long templateID)
        {
            int volumeIndex = 0;
            IVolume volume = null;
            // Volume selection starts with the first existing volume, or a new default volume if
            // the publication has none.
            if (Publication.Volumes.Count > 0)
            {
                volume = ((VolumeCollection)Publication.Volumes)[volumeIndex];
            }
            else
            {
                volume = Volume.CreateDefaultVolume(Publication);
            }
            // The template's node chain is the reference that the cloned chain is walked against.
            IPublication templatePublication = Publication.Open(templateID, null);

            IPubNode origRootNode = templatePublication.RootNode;

            IPubNode newRootNode = Publication.RootNode.Clone();
            newRootNode.ID = -1;
            newRootNode.Publication = Publication; // because IOutlineNode is FirstDoc with no publication and IPublication has it customit.publication as null			
            Publication.RootNode = newRootNode;	// need to set otherwise exception in foreach method

            IPubNode newnode = newRootNode.NextNode;

            // A clone with only a root returns before any volume, table or entry work.
            if (newnode == null)
            {
                return;
            }
            IPubNode origNode = origRootNode.NextNode;
            // Tracks the template node's volume ID so that a change of volume in the template
            // moves the clone to the next publication volume.
            long lastVolumeID = origNode.Volume.ID;

            while (newnode != null)
            {
                // Each change of template volume ID takes the next publication volume; past the
                // last index, the last volume stays in use. Example: template volume IDs 10, 10,
                // 20, 30 with two publication volumes give volume 0, 0, 1, 1.
                if (origNode.Volume.ID != lastVolumeID)
                {
                    volumeIndex++;
                    if (volumeIndex < Publication.Volumes.Count)
                    {
                        volume = ((VolumeCollection)Publication.Volumes)[volumeIndex];
                    }
                }
                lastVolumeID = origNode.Volume.ID;

                switch (newnode.NodeType)
                {

                    // Volume and tab nodes are neither inserted nor given a volume, but both
                    // pointers still advance to keep the chains aligned.
                    case NodeType.Volume:
                        newnode = newnode.NextNode;
                        origNode = origNode.NextNode;
                        continue;

                    case NodeType.Chapter:
                    case NodeType.Section:
                    case NodeType.Document:
                        // The document is inserted first; the node itself is inserted after the
                        // switch.
                        if (newnode.Document != null)
                            newnode.Document.InsertDb();
                        break;

                    // In hybrid publications, topic begin/end and node-cover-page nodes are
                    // dropped: the pointer steps past the node, which is then removed from the
                    // sibling collection of the node that follows it. The template pointer
                    // advances too.
                    case NodeType.TopicBegin:
                        if (Publication.IsHybrid)
                        {
                            IPubNode tempnode1 = newnode;
                            newnode = newnode.NextNode;
                            ((PubNodeCollection)newnode.Siblings).Remove(tempnode1);
                            origNode = origNode.NextNode;
                            continue; // don't increment
                        }
                        break;

                    case NodeType.TopicEnd:
                        if (Publication.IsHybrid)
                        {
                            IPubNode tempnode2 = newnode;
                            newnode = newnode.NextNode;
                            ((PubNodeCollection)newnode.Siblings).Remove(tempnode2);
                            origNode = origNode.NextNode;
                            continue; // don't increment
                        }
                        break;

                    case NodeType.NodeCoverPage:
                        if (Publication.IsHybrid)
                        {
                            IPubNode tempnode3 = newnode;
                            newnode = newnode.NextNode;
                            ((PubNodeCollection)newnode.Siblings).Remove(tempnode3);
                            origNode = origNode.NextNode;
                            continue; // don't increment
                        }
                        break;

                    case NodeType.Tab:
                        newnode = newnode.NextNode;
                        origNode = origNode.NextNode;
                        continue;
                }

                // Every node that reaches here gets the current volume and is inserted.
                newnode.Volume = volume;
                newnode.InsertDb();

                // After the merged section and its document are inserted, each merged document and
                // the section's own document set MergeTarget to the section document's ID and are
                // saved.
                if (newnode.NodeType == NodeType.Section && newnode.IsMergedSection())
                {
                    foreach (IDocumentNode mergedNode in ((IOutlineNode)newnode).GetMergedDocumentNodes())
                    {
                        mergedNode.Document.MergeTarget =
                            newnode.Document.ID;
                        mergedNode.Document.UpdateDb();
                    }

                    newnode.Document.MergeTarget = newnode.Document.ID;
                    newnode.Document.UpdateDb();
                }

                newnode = newnode.NextNode;
                origNode = origNode.NextNode;
            }

            // Volume selection restarts for the table pass and follows the same rules as the first
            // pass.
            volumeIndex = 0;

            if (Publication.Volumes.Count > 0)
            {
                volume = ((VolumeCollection)Publication.Volumes)[volumeIndex];
            }
            else
            {
                volume = Volume.CreateDefaultVolume(Publication);
            }

            TableCollection tables = (TableCollection)Publication.Tables;

            // Get the original tables from the template
            IPubNode node = origRootNode.NextNode;
            // Table entries of each template table node are gathered depth-first into
            // _origTableEntries; this order must match the clone's entries in the last phase.
            for (; node != null; node = node.NextNode)
            {
                ArrayList tableDocConcepts = new ArrayList();
                if (node is ITableNode)
                {
                    ITableNode myTable = node as ITableNode;
                    if (myTable.GetTableDocumentData(null, out tableDocConcepts, true))
                    {
                        TableEntryCollection tbEntryCollection = CreateTableEntryCollection();
                        tbEntryCollection.InitializeTableEntryCollectionWithBool(myTable, tableDocConcepts, true);
                        RecurseTableEntries(tbEntryCollection, true);
                    }
                }
            }

            // Get the table for the clone publication and copy them back to this publication
            // Ie. The volume node that a table relates to is from the template but the other things we need are in the clone	
            newnode = newRootNode.NextNode;
            origNode = origRootNode.NextNode;
            lastVolumeID = origNode.Volume.ID;
            while (newnode != null)
            {
                if (origNode.Volume.ID != lastVolumeID)
                {
                    volumeIndex++;
                    if (volumeIndex < Publication.Volumes.Count)
                    {
                        volume = ((VolumeCollection)Publication.Volumes)[volumeIndex];
                    }
                }
                lastVolumeID = origNode.Volume.ID;

                // Only table and cover nodes are acted on in this pass; all other nodes just
                // advance both pointers.
                if (newnode is ITableNode || newnode is ICoverNode)
                {
                    if (newnode is ITableNode)
                    {
                        ITableNode currentTableNode = newnode as ITableNode;
                        // The clone table node's Tag holds the ID of its template node, which is
                        // looked up under the template root.
                        ITableNode prevTableNode = origRootNode.GetNodeByID((long)currentTableNode.Tag) as ITableNode;

                        // If the node wasn't available in the template then remove it and move onto the next node
                        if (prevTableNode == null)
                        {
                            IPubNode tempnode1 = newnode;
                            newnode = newnode.NextNode;
                            ((PubNodeCollection)newnode.Siblings).Remove(tempnode1);
                            origNode = origNode.NextNode;
                            continue;
                        }

                        // get the table object from the current publication and assign it to the ttable node
                        ITable tableObject = tables.GetSingleTableWithTypes(prevTableNode.TableType, prevTableNode.ContentType);

                        // if there was no table object, don't allow this node
                        if (tableObject == null)
                        {
                            IPubNode tempnode1 = newnode;
                            newnode = newnode.NextNode;
                            ((PubNodeCollection)newnode.Siblings).Remove(tempnode1);
                            origNode = origNode.NextNode;
                            continue;
                        }

                        // The clone node is bound to this publication's table of the same types as
                        // the template node.
                        currentTableNode.TableContent.Table = tableObject;

                        // ReferenceObjectKey depends on table type: for figure and TOC tables it
                        // is the publication ID; for in-house tables it is the current volume ID;
                        // for other types it is the ID of the clone node whose Tag equals the ID
                        // of the template's reference node.
                        if (currentTableNode.TableType == TableType.Figure || currentTableNode.TableType == TableType.Toc)
                        {
                            currentTableNode.TableContent.ReferenceObjectKey = Publication.ID;
                        }
                        else if (currentTableNode.TableType == TableType.InHouseTable)
                        {
                            currentTableNode.TableContent.ReferenceObjectKey = volume.ID;
                        }
                        else
                        {
                            IPubNode originalNode = prevTableNode.TableContent.ReferenceObject as IPubNode;

                            // Match the woinky node for derivative table and toc types. (ie. InsertionChangeTable, EquationTable)
                            if (originalNode == null)
                            {
                                IPubNode tempnode1 = newnode;
                                newnode = newnode.NextNode;
                                ((PubNodeCollection)newnode.Siblings).Remove(tempnode1);
                                origNode = origNode.NextNode;
                                continue;
                            }

                            // Linear scan of this publication's nodes for one tagged with the
                            // template reference node's ID; if the scan ends without a match, the
                            // table node is removed.
                            IPubNode woinkyNodeMatch = Publication.RootNode.NextNode;
                            for (; woinkyNodeMatch != null; woinkyNodeMatch = woinkyNodeMatch.NextNode)
                            {
                                if (woinkyNodeMatch.Tag != null && originalNode.ID == (long)woinkyNodeMatch.Tag)
                                    break;
                            }

                            if (woinkyNodeMatch == null)
                            {
                                IPubNode tempnode1 = newnode;
                                newnode = newnode.NextNode;
                                ((PubNodeCollection)newnode.Siblings).Remove(tempnode1);
                                origNode = origNode.NextNode;
                                continue;
                            }

                            currentTableNode.TableContent.ReferenceObjectKey = woinkyNodeMatch.ID;
                        }

                        // The table content is inserted before the node itself, and only after
                        // every removal check has passed.
                        currentTableNode.TableContent.InsertDb();
                        currentTableNode.Volume = volume;
                        currentTableNode.InsertDb();
                    }
                    else
                    {
                        ICoverNode cn = newnode as ICoverNode;

                        // A cover node is kept only when its publication has a cover page and this
                        // publication is not hybrid; otherwise it is removed like the other
                        // rejected nodes.
                        if (!(cn != null && cn.Publication.CoverPage != null) || Publication.IsHybrid)
                        {
                            IPubNode tempnode1 = newnode;
                            newnode = newnode.NextNode;
                            ((PubNodeCollection)newnode.Siblings).Remove(tempnode1);
                            origNode = origNode.NextNode;
                            continue;
                        }
                        cn.Volume = volume;
                        cn.InsertDb();
                    }
                }
                newnode = newnode.NextNode;
                origNode = origNode.NextNode;
            }

            // Walks the clone's table nodes the same way as the template pass; with isOrig false,
            // RecurseTableEntries copies text and omitted flags by position.
            node = newRootNode.NextNode;
            for (; node != null; node = node.NextNode)
            {
                if (node is ITableNode)
                {
                    ITableNode myTable = node as ITableNode;
                    ArrayList tableDocConcepts = new ArrayList();
                    if (myTable.GetTableDocumentData(null, out tableDocConcepts, true))
                    {
                        TableEntryCollection tbEntryCollection = CreateTableEntryCollection();
                        tbEntryCollection.InitializeTableEntryCollectionWithBool(myTable, tableDocConcepts, true);
                        RecurseTableEntries(tbEntryCollection, false);
                    }
                }
            }
        }

        /// <summary>
        /// With isOrig true, appends each entry and then its children (pre-order) to
        /// _origTableEntries. With false, it walks in the same order, copying Text and OmittedFlags
        /// from the entry at _origTableEntryCounter and inserting the entry. Example: template
        /// entries A(A1, A2), B are stored as [A, A1, A2, B]; a clone of the same shape takes A
        /// from 0, A1 from 1, A2 from 2 and B from 3.
        /// </summary>
        public void RecurseTableEntries(CollectionBase tbEntryCollection, bool isOrig)
        {
            TableEntryCollection tbCollection = (TableEntryCollection)tbEntryCollection;
            foreach (ITableEntry tb in tbCollection)
            {
                if (isOrig)
                {
                    _origTableEntries.Add(tb);
                }
                else
                {
                    // Any failure here, such as an index past the collected list or a null entry,
                    // is swallowed; the counter still advances, so later entries keep their
                    // positions.
                    try
                    {
                        // update the text in the table entry nodes for this clone, set back to original text from source publication
                        ITableEntry originalEntry = _origTableEntries[_origTableEntryCounter] as ITableEntry;
                        tb.Text = originalEntry.Text;
                        tb.OmittedFlags = originalEntry.OmittedFlags;
                        ((IWCFObject<IpubTableentrynode>)tb).InsertDb();
                    }
                    catch
                    { }
                    _origTableEntryCounter++;
                }
                if (tb.HasChildren())
                {
                    RecurseTableEntries(tb.Children as TableEntryCollection, isOrig);
                }
            }
        }

        /// <summary>
        /// Uses the publication's existing privileges, or fetches them for the logged-in user. It
        /// then turns front-matter write on and read off, builds a granted-publications object from
        /// those privileges and grants it to the user. Nothing happens if there is no publication
        /// or no logged-in user, or if the factory returns null.
        /// </summary>
        public void AssignPrivilege()
        {
            if (Publication != null)
            {
                IUser user = GetServiceHelper().LoginService.User;
                if (user != null)
                {
                    IPrivileges privileges = Publication.Privileges ?? Publication.GetPrivileges(user);
                    privileges.SetPrivilege(AccessPrivileges.Front_Matter_Write, true);
                    privileges.SetPrivilege(AccessPrivileges.Front_Matter_Read, false);

                    IGrantedPublications grantPublications = GetGrantedPublicationsByPublicationAndPrivileges(Publication, privileges);

                    if (grantPublications != null)
                    {
                        grantPublications.Grant(user);
                    }
                }
            }
        }

        #endregion
        #endregion // PROPERTIES and PUBLIC METHODS

    }
}
