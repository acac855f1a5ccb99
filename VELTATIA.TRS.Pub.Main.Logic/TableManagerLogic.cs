/*
 * Marks which publication nodes are left out of a table and resets stored table entries, writing
 * each change through the nodes' and entries' own database methods. One save path walks the entry
 * chains built from a table node's document data and sets a flag on each entry; the other recurses
 * through a node tree and sets the omit flag on the nodes themselves. A private helper rebuilds
 * the entry collection and keeps only entries whose node id is selected, and the three reset
 * methods delete or edit those entries. The injected collection factory must be set before any
 * method that builds entries runs.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    public class TableManagerLogic : ITableManagerLogic
    {
        /// <summary>
        /// Unity sets this factory by property injection; each call yields a fresh collection, so
        /// no entry state carries over between method calls.
        /// </summary>
        [Dependency]
        public Func<TableEntryCollection> CreateTableEntryCollection
        {
            get;
            set;
        }

        [InjectionConstructor]
        public TableManagerLogic()
        {

        }
        #region Public Methods

        public void SaveTableSpecificedNodes(ITableNode tableNode, long[] selectedNodeIds)
        {
            ArrayList arrayList = new ArrayList();
            // If the document data cannot be read, nothing is saved; the new ArrayList is only a
            // placeholder replaced by the out argument.
            if (tableNode.GetTableDocumentData(null, out arrayList, true))
            {
                TableEntryCollection tableEntryCollection = CreateTableEntryCollection();
                tableEntryCollection.InitializeTableEntryCollectionWithBool(tableNode, arrayList, true);
                foreach (ITableEntry tableEntry in tableEntryCollection)
                {
                    // Only the head entry's owner volume is checked, and a locked volume skips the
                    // whole chain that starts there.
                    if (!tableEntry.OwnerTable.Volume.IsLocked)
                    {
                        // Entries form a linked chain through NextEntry, so every linked entry is
                        // written, not just the collection's items.
                        for (ITableEntry nextEntry = tableEntry; nextEntry != null; nextEntry = nextEntry.NextEntry)
                        {
                            IPubNode innerNode = nextEntry.EntryObject as IPubNode;
                            // Unselected entries are set to False rather than left alone, so the
                            // saved state mirrors the selection exactly; entries not holding a pub
                            // node are always False.
                            if (innerNode != null && Array.Exists(selectedNodeIds, value => value == innerNode.ID))
                            {
                                nextEntry.OmittedFlags = IsOmittedFlags.True;
                            }
                            else
                            {
                                nextEntry.OmittedFlags = IsOmittedFlags.False;
                            }
                            // An ID of 0 marks an entry not yet stored, so it is inserted; any
                            // other ID is updated in place.
                            if(nextEntry.ID == 0)
                            {
                                nextEntry.InsertDb();
                            }
                            else
                            {
                                nextEntry.UpdateDb();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only outline, document and table nodes are written and descended into; other child types
        /// and their subtrees are skipped. With selection {5}, an unlocked child with ID 5 gets
        /// true and ID 7 gets false.
        /// </summary>
        public void SaveGlobalTableNodes(IPubNode node, long[] selectedNodeIds)
        {
            if (node.ChildNodes != null)
            {
                foreach (IPubNode subNode in node.ChildNodes)
                {
                    if (subNode != null)
                    {
                        if(subNode is IOutlineNode || subNode is IDocumentNode || subNode is ITableNode)
                        {
                            if (!subNode.Volume.IsLocked)
                            {
                                if (Array.Exists(selectedNodeIds, item => item == subNode.ID))
                                {
                                    subNode.OmitFromTable = true;
                                    subNode.UpdateDb();
                                }
                                else
                                {
                                    subNode.OmitFromTable = false;
                                    subNode.UpdateDb();
                                }
                            }
                            // Recursion happens even for locked nodes, so unlocked descendants of
                            // a locked node are still updated.
                            SaveGlobalTableNodes(subNode, selectedNodeIds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search in child order that returns the first match; the passed root itself
        /// is never compared, and null means no match.
        /// </summary>
        public IPubNode GetSelectedTableNode(IPubNode Pubdata, long idTable)
        {
            if (Pubdata.ChildNodes != null)
            {
                foreach (IPubNode subNode in Pubdata.ChildNodes)
                {
                    if (subNode.ID == idTable)
                    {
                        return subNode;
                    }
                    else if(subNode.ChildNodes != null && subNode.ChildNodes.Count > 0)
                    {
                        // The pattern match skips a null result, so a failed subtree search moves
                        // on to the next sibling.
                        if (GetSelectedTableNode(subNode, idTable) is IPubNode tableNode)
                        {
                            return tableNode;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike the save path, locked volumes are not checked here; an empty list comes back when
        /// the data cannot be read.
        /// </summary>
        private IList<ITableEntry> GetTableEntries(ITableNode tableNode, long[] selectedNodeIds)
        {
            IList<ITableEntry> tableEntriesList = new List<ITableEntry>();
            ArrayList arrayList = new ArrayList();
            if (tableNode.GetTableDocumentData(null, out arrayList, true))
            {
                TableEntryCollection tableEntryCollection = CreateTableEntryCollection();
                tableEntryCollection.InitializeTableEntryCollectionWithBool(tableNode, arrayList, true);
                foreach (ITableEntry tableEntry in tableEntryCollection)
                {
                    for (ITableEntry nextEntry = tableEntry; nextEntry != null; nextEntry = nextEntry.NextEntry)
                    {
                        IPubNode innerNode = nextEntry.EntryObject as IPubNode;
                        if (innerNode != null && Array.Exists(selectedNodeIds, value => value == innerNode.ID))
                        {
                            tableEntriesList.Add(nextEntry);
                        }
                    }
                }
            }
            IList<ITableEntry> tableEntriesListResult = tableEntriesList;
            return tableEntriesListResult;
        }
        public void ResetTableEntryDataGlobal(ITableNode tableNode, long[] selectedNodeIds)
        {
            var tableEntriesList = GetTableEntries(tableNode, selectedNodeIds);
            foreach (ITableEntry tableEntry in tableEntriesList)
            {
                if (tableEntry.EntryObject is IPubNode)
                {
                    IPubNode node = tableEntry.EntryObject as IPubNode;
                    // The node's omit flag is cleared and saved before its entry is deleted, so
                    // the node is no longer marked as omitted.
                    node.OmitFromTable = false;
                    node.UpdateDb();
                }
                tableEntry.DeleteDb();
            }
        }
        public void ResetTableEntryData(ITableNode tableNode, long[] selectedNodeIds)
        {
            var tableEntriesList = GetTableEntries(tableNode, selectedNodeIds);
            foreach (ITableEntry tableEntry in tableEntriesList)
            {
                tableEntry.DeleteDb();
            }
        }
        public void ResetTableEntryText(ITableNode tableNode, long[] selectedNodeIds)
        {
            var tableEntriesList = GetTableEntries(tableNode, selectedNodeIds);
            foreach (ITableEntry tableEntry in tableEntriesList)
            {
                // The entry is kept and only its text is cleared and saved.
                tableEntry.Text = null;
                tableEntry.UpdateDb();
            }
        }
        #endregion
    }
}
