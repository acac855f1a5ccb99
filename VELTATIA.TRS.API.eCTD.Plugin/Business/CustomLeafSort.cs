/*
 * Works out SortOrder values for placing a new item among existing leaf or placeholder rows by
 * giving the two neighbouring values the caller must place it between. Every public calculation
 * first rebuilds a private DataTable, either from the leaf collection passed to one constructor or
 * from the node collection passed to the other, and then reads it through a DataView ordered by
 * SortOrder. Positional placement returns a (previous, next) pair. Alphabetical placement returns
 * a single midpoint value. GetSequenceLeafs reads the table left by the most recent calculation,
 * so one of the other public methods must have run first.
 */
using System;
using System.Collections;
using System.Data;

using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using System.Linq;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class CustomLeafSort
    {
        private const string SORT_ORDER_COL = "SortOrder";
        private const string LEAF_KEY_COL = "LeafKey";
        private const string SEQUENCE_NUMBER_COL = "SequenceNumber";
        private const string LIFECYCLE_ORIGIN_COL = "LifeCycleOrigin";
        private const string PROCESSED_COL = "Processed";
        private const string TITLE_COL = "Title";

        /// <summary>
        /// Set only by the leaf-collection constructor; PopulateTable enumerates it by casting it
        /// to ArrayList.
        /// </summary>
        private LeafObjectCollection leafs;
        private ArrayList sortedLeafs;
        /// <summary>
        /// Rebuilt from scratch by each public calculation method, so rows never carry over between
        /// calls.
        /// </summary>
        private DataTable leafTable;
        /// <summary>
        /// When non-null, this collection is the data source instead of the leaf collection.
        /// </summary>
        private ICollection _neCollection;

        public ICollection NodeCollection
        {
            get { return _neCollection; }
            set { _neCollection = value; }
        }

        public CustomLeafSort(LeafObjectCollection leafs)
        {
            this.leafs = leafs;
        }

        public CustomLeafSort(ICollection nodeCollection)
        {
            NodeCollection = nodeCollection;
        }

        /// <summary>
        /// Makes one row per leaf, with its sequence number taken from the owning submission of the
        /// parent folder's node group.
        /// </summary>
        private void PopulateTable()
        {
            leafTable = new DataTable();

            DataColumn objCol = new DataColumn(LEAF_KEY_COL, typeof(long));
            leafTable.Columns.Add(objCol);
            leafTable.Columns.Add(SEQUENCE_NUMBER_COL, typeof(int));
            leafTable.Columns.Add(SORT_ORDER_COL, typeof(double));
            leafTable.Columns.Add(LIFECYCLE_ORIGIN_COL, typeof(long));
            leafTable.Columns.Add(PROCESSED_COL, typeof(string));
            leafTable.Columns.Add(TITLE_COL, typeof(string));

            DataRow drNew;

            foreach (ILeafObject lr in (ArrayList)leafs)
            {
                drNew = leafTable.NewRow();
                drNew[LEAF_KEY_COL] = lr.ID;
                drNew[SEQUENCE_NUMBER_COL] = lr.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber;
                drNew[SORT_ORDER_COL] = lr.SortOrder;
                drNew[LIFECYCLE_ORIGIN_COL] = lr.LifeCycleOrigin;
                drNew[PROCESSED_COL] = "No";
                drNew[TITLE_COL] = lr.Name;
                leafTable.Rows.Add(drNew);
            }
        }

        /// <summary>
        /// Adds a row for each placeholder subfolder and each leaf in NodeCollection. Folders of
        /// any other type are skipped, and null entries fall through to the leaf branch and are
        /// skipped by the null check.
        /// </summary>
        private void PopulateNewTable()
        {
            leafTable = new DataTable();

            DataColumn objCol = new DataColumn(LEAF_KEY_COL, typeof(long));
            leafTable.Columns.Add(objCol);
            leafTable.Columns.Add(SEQUENCE_NUMBER_COL, typeof(int));
            leafTable.Columns.Add(SORT_ORDER_COL, typeof(double));
            leafTable.Columns.Add(LIFECYCLE_ORIGIN_COL, typeof(long));
            leafTable.Columns.Add(PROCESSED_COL, typeof(string));
            leafTable.Columns.Add(TITLE_COL, typeof(string));

            DataRow drNew;
            IFolderObject fr = null;
            ILeafObject lr = null;

            foreach (INodeObject neNode in NodeCollection)
            {
                if (neNode is IFolderObject)
                {
                    fr = (IFolderObject)neNode;
                    if (fr.FolderType == Common.Data.Interface.Enums.FolderType.ePlaceHolderSubFolder)
                    {
                        // Placeholder rows take their SortOrder from the folder's node group and
                        // leave LifeCycleOrigin as DBNull.
                        drNew = leafTable.NewRow();
                        drNew[LEAF_KEY_COL] = fr.ID;
                        drNew[SEQUENCE_NUMBER_COL] = fr.Submission.SequenceNumber;
                        drNew[SORT_ORDER_COL] = fr.NodeGroup.SortOrder;
                        drNew[PROCESSED_COL] = "No";
                        drNew[TITLE_COL] = fr.FullTitle;
                        leafTable.Rows.Add(drNew);
                    }
                }
                //Removed check for Leaf object since eCTD 4.0 requires sorting for lifecycle table nodes
                else
                {
                    // A direct cast, so a node that is neither a folder nor a leaf throws
                    // InvalidCastException here.
                    lr = (ILeafObject)neNode;
                    if (lr != null)
                    {
                        drNew = leafTable.NewRow();
                        drNew[LEAF_KEY_COL] = lr.ID;
                        drNew[SEQUENCE_NUMBER_COL] = lr.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber;
                        drNew[SORT_ORDER_COL] = lr.SortOrder;
                        drNew[LIFECYCLE_ORIGIN_COL] = lr.LifeCycleOrigin;
                        drNew[PROCESSED_COL] = "No";
                        drNew[TITLE_COL] = lr.Name;
                        leafTable.Rows.Add(drNew);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the DataRows, not leaf objects, for one sequence, ordered by SortOrder. The
        /// filter string is, for example, "SequenceNumber=3".
        /// </summary>
        public ArrayList GetSequenceLeafs(int sequenceNumber)
        {
            sortedLeafs = new ArrayList();

            DataRow[] foundRows;
            foundRows = leafTable.Select(String.Format("{0}={1}", SEQUENCE_NUMBER_COL, sequenceNumber), SORT_ORDER_COL);
            sortedLeafs.AddRange(foundRows);

            return sortedLeafs;
        }

        public void GetSortOrderValues(
            EctdTreeNode targetNode,
            int selSeqNum,
            bool insertBefore,
            out double prevSortOrder,
            out double nextSortOrder)
        {
	        // The data source is picked by whether NodeCollection was set, which depends on which
	        // constructor was used.
	        if (NodeCollection == null)
            {
                PopulateTable();
            }
            else
            {
                PopulateNewTable();
            }

            // The view is sorted on SortOrder, which both orders the rows and lets DataView.Find
            // look rows up by their SortOrder value.
            DataView dv = new DataView(leafTable, string.Empty, SORT_ORDER_COL, DataViewRowState.CurrentRows);
            // With nothing to sort against, the fixed bounds 0 and 2 are returned.
            if (leafTable.Rows.Count == 0)
            {
                prevSortOrder = 0.0;
                nextSortOrder = 2.0;
                return;
            }

            // Changes for Placeholder insertion: 
            // #Below reference key is now from LeafObject or Folder Placeholder
            // #Condition check on LeafObject to FolderObject
            if (targetNode.IsLeaf)
            {
                // A leaf target places relative to that leaf. Any other node places at the start
                // or end of the whole view.
                ILeafObject lo = targetNode.LeafObject;
                CalculateSortOrderOnLeaf(dv, lo, selSeqNum, insertBefore, out prevSortOrder, out nextSortOrder);
            }
            else
            {
                CalculateSortOrderOnFolder(dv, insertBefore, out prevSortOrder, out nextSortOrder);
            }
        }

        /// <summary>
        /// This will calculate the sort order value based on given PlaceHolder folder 
        /// when document pasting or an import run
        /// </summary>
        /// <param name="leaf">Leaf to insert at, or null to insert on the folder</param>
        public void GetSortOrderValues(
            ILeafObject leaf,
            int selSeqNum,
            bool insertBefore,
            out double prevSortOrder,
            out double nextSortOrder)
        {
            if (NodeCollection == null)
            {
                PopulateTable();
            }
            else
            {
                PopulateNewTable();
            }

            DataView dv = new DataView(leafTable, string.Empty, SORT_ORDER_COL, DataViewRowState.CurrentRows);
            if (leafTable.Rows.Count == 0)
            {
                prevSortOrder = 0.0;
                nextSortOrder = 2.0;
                return;
            }

            //Inserting at placeholder node itself
            if (leaf != null)
            {
                CalculateSortOrderOnLeaf(dv, leaf, selSeqNum, insertBefore, out prevSortOrder, out nextSortOrder);
            }
            //Inserting on folder based on position
            else
            {
                CalculateSortOrderOnFolder(dv, insertBefore, out prevSortOrder, out nextSortOrder);
            }
        }

        public double GetSortOrderValueByAlphabetical(string leafTitle)
        {
	        if (NodeCollection == null)
            {
                PopulateTable();
            }
            else
            {
                PopulateNewTable();
            }

            DataView dv = new DataView(leafTable, string.Empty, SORT_ORDER_COL, DataViewRowState.CurrentRows);
            double nextSortOrder = 1.0;

            if (leafTable.Rows.Count == 0)
            {
                return nextSortOrder;
            }

            // This value is overwritten in the loop or not used on any return path.
            nextSortOrder = dv.Count + 1;
            double PrevSortOrder;
            // Case-insensitive comparison. If the new title sorts at or before the first row's
            // title, the result is half of the first SortOrder, for example 2 gives 1.
            if (string.Compare(dv[0].Row[TITLE_COL].ToString(), leafTitle, true) >= 0)
            {
                return double.Parse(dv[0].Row[SORT_ORDER_COL].ToString()) / Convert.ToDouble(2);
            }
            // Walks the rows in SortOrder order and stops at the first one whose title is not less
            // than the new title. This assumes the existing SortOrder already follows title order.
            // Example: "Alpha"=1 and "Gamma"=3, new title "Beta", gives (1+3)/2 = 2.
            for (int i = 1; i < dv.Count; i++)
            {
                if (string.Compare(dv[i].Row[TITLE_COL].ToString(), leafTitle, true) >= 0)
                {
                    PrevSortOrder = double.Parse(dv[i - 1].Row[SORT_ORDER_COL].ToString());
                    nextSortOrder = double.Parse(dv[i].Row[SORT_ORDER_COL].ToString());
                    return ((PrevSortOrder + nextSortOrder) / Convert.ToDouble(2));
                }
            }
            // The title sorts after every row, so the result is the last SortOrder plus 1, for
            // example 3 gives 4.
            return double.Parse(dv[dv.Count - 1].Row[SORT_ORDER_COL].ToString()) + 1.0;
        }

        private void CalculateSortOrderOnLeaf(
            DataView objView,
            ILeafObject leaf,
            int selectedSequenceNumber,
            bool insertBefore,
            out double prevSortOrder,
            out double nextSortOrder)
        {
            // If the destination seqNum differs from the source,
            // just insert at the end of the group.
            int seqNum = selectedSequenceNumber;
            // The leaf's sequence comes from its parent folder's owning submission, the same path
            // used to fill the SequenceNumber column.
            int leafSeqNum = leaf.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber;

            // A different target sequence ignores the leaf position and returns the last SortOrder
            // and that value plus 2, for example 5 gives 5 and 7.
            if (seqNum != leafSeqNum)
            {
                prevSortOrder = double.Parse(objView[(objView.Count - 1)].Row[SORT_ORDER_COL].ToString());
                nextSortOrder = prevSortOrder + 2.0;
                return;
            }

            // Find matches on the sort key, so the leaf's SortOrder must exist in the view for the
            // index lookups below.
            int rowIndex = objView.Find(leaf.SortOrder);
            // Example with SortOrders 1, 3, 5 and the leaf at 3: before gives (1, 3), after gives
            // (3, 5). Before the first row gives (0, 1), and after the last row gives (5, 7).
            if (insertBefore)
            {
                if (rowIndex == 0)
                    prevSortOrder = 0.0;
                else
                    prevSortOrder = double.Parse(objView[(rowIndex - 1)].Row[SORT_ORDER_COL].ToString());
                nextSortOrder = double.Parse(objView[rowIndex].Row[SORT_ORDER_COL].ToString());
            }
            else
            {
                prevSortOrder = double.Parse(objView[rowIndex].Row[SORT_ORDER_COL].ToString());
                if (rowIndex == (objView.Count - 1))
                    nextSortOrder = prevSortOrder + 2.0;
                else
                    nextSortOrder = double.Parse(
                                                    objView[(rowIndex + 1)].Row[SORT_ORDER_COL].ToString()
                                                );
            }
        }

        /// <summary>
        /// Places relative to the whole view: before gives 0 and the first SortOrder, and after
        /// gives the last SortOrder and that value plus 2. The view must not be empty, which the
        /// callers check first.
        /// </summary>
        private void CalculateSortOrderOnFolder(
            DataView objView,
            bool insertBefore,
            out double prevSortOrder,
            out double nextSortOrder)
        {
            if (insertBefore)
            {
                prevSortOrder = 0.0;
                nextSortOrder = double.Parse(objView[0].Row[SORT_ORDER_COL].ToString());
                return;
            }
            else
            {
                prevSortOrder = double.Parse(objView[(objView.Count - 1)].Row[SORT_ORDER_COL].ToString());
                nextSortOrder = prevSortOrder + 2.0;
            }
        }
    }
}
