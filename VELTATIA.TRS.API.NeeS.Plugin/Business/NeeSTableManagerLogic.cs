/*
 * Serves table-manager requests for one publication by loading it through a lazily resolved
 * publication service, walking its table nodes and the entries each table holds, and turning them
 * into view models for lists, trees and combo boxes. Per-table work first locates the table node
 * through the table manager service. Entry trees come from a fresh TableEntryCollection made by
 * the injected factory and initialised with that table's document data. Saves and resets hand only
 * the IDs of the selected nodes to the table manager service. Query methods log and rethrow
 * errors, while save, reset and regenerate methods log and return false; several methods block on
 * the publication fetch with .Result and finish synchronously.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Nodes;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Holds three lazily created services and one collection factory, all supplied by Unity
    /// property injection, and uses them on every request instead of holding publication state of
    /// its own.
    /// </summary>
    public class NeeSTableManagerLogic : BaseNeeSLogic
    {
        /// <summary>
        /// Logger for this class; each catch block writes a method name and the exception to it
        /// before rethrowing or returning false.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Caches for the injected factories below; each stays null until its property is first
        /// read with a factory set, and a null result from the factory is requested again on the
        /// next read.
        /// </summary>
        private PublicationLogic _publicationLogic = null;
        private Pub.Framework.Interface.IPublicationBrowserLogic _publicationBrowserService = null;
        private Pub.Main.Interface.ITableManagerLogic _tableManagerService = null;

        #region #region PublicationLogic

        /// <summary>
        /// Unity sets this factory through property injection; the PublicationLogic property calls
        /// it at most once per non-null result and then reuses that instance for this object's
        /// lifetime.
        /// </summary>
        [Dependency]
        public Func<PublicationLogic> GetPublicationLogic { get; set; }

        public PublicationLogic PublicationLogic
        {
            get
            {
                if (_publicationLogic == null && GetPublicationLogic != null)
                {
                    _publicationLogic = GetPublicationLogic();
                }
                return _publicationLogic;
            }
        }
        #endregion

        #region #region PublicationBrowserLogic

        /// <summary>
        /// Same lazy pattern as PublicationLogic; GeneratePublicationNodeOmitGlobal casts the
        /// resolved service to the concrete PublicationBrowserLogic, so another implementation
        /// reaches GenerateIcons as null.
        /// </summary>
        [Dependency]
        public Func<Pub.Framework.Interface.IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        public Pub.Framework.Interface.IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                if (_publicationBrowserService == null && GetPublicationBrowserService != null)
                {
                    _publicationBrowserService = GetPublicationBrowserService();
                }
                return _publicationBrowserService;
            }
        }

        #region #region TableManagerLogic

        /// <summary>
        /// Resolved lazily like the other services; used to find a table node by ID and to apply
        /// the save and reset actions.
        /// </summary>
        [Dependency] public Func<Pub.Main.Interface.ITableManagerLogic> GetTableManagerService { get; set; }

        public Pub.Main.Interface.ITableManagerLogic TableManagerService
        {
            get
            {
                if (_tableManagerService == null && GetTableManagerService != null)
                {
                    _tableManagerService = GetTableManagerService();
                }

                return _tableManagerService;
            }
        }

        #endregion

        /// <summary>
        /// Each call site invokes this once per table and initialises the new collection with that
        /// table node and its document data before reading any entry.
        /// </summary>
        [Dependency]
        public Func<TableEntryCollection> CreateTableEntryCollection { get; set; }
        #endregion

        #region #region Filter Tables
        /// <summary>
        /// Builds one list entry per table according to the filter: valueFilter is cast to
        /// TableFilterFlags, and pubNodeId is compared with the node behind each non-bookmark entry
        /// of each table. A filter value not handled in the switch adds nothing, so the result is
        /// empty.
        /// </summary>
        public async Task<List<TableViewModel>> GetFilterDataTableView(long pubId, long pubNodeId, int valueFilter)
        {
            TableFilterFlags filter = (TableFilterFlags)valueFilter;
            // The publication is fetched and its tables listed before the try block, so a failure
            // here propagates without being logged by this method.
            var publication = PublicationLogic.GetPublication(pubId, useCache: true).Result;
            var tables = publication.GetTableNodes();
            List<TableViewModel> lstTableView = new List<TableViewModel>();
            try
            {
                foreach (var tableNode in tables)
                {
                    bool notFound = false;
                    ArrayList newTableData = new ArrayList();
                    // A table whose document data cannot be read is skipped and produces no list
                    // entry under any filter.
                    if (tableNode.GetTableDocumentData(null, out newTableData, true))
                    {
                        TableEntryCollection TableEntryCollection = CreateTableEntryCollection.Invoke();
                        TableEntryCollection.InitializeTableEntryCollectionWithBool(tableNode, newTableData, true);
                        // The entries form a linked list walked through NextEntry until it yields
                        // null, starting from the first entry of the collection.
                        var currEntry = TableEntryCollection[0];
                        bool isFound = false;

                        while (null != currEntry)
                        {
                            // Bookmarks are skipped before the filter runs, so they never set
                            // notFound; a table holding only bookmarks therefore never appears as
                            // unused.
                            if (currEntry.EntryObject is IPubBookmark)
                            {
                                currEntry = currEntry.NextEntry;
                                continue;
                            }
                            IPubNode currentPubNode = currEntry.EntryObject as IPubNode;
                            switch (filter)
                            {

                                // AllTables adds a Green model for each matching entry that is
                                // omitted neither on the entry nor on the node, and a Gray model
                                // when either is omitted; a table with several matching entries is
                                // therefore listed several times.
                                case TableFilterFlags.AllTables:
                                    if (currentPubNode.ID == pubNodeId)
                                    {
                                        notFound = false;
                                        isFound = true;
                                        if (!currEntry.OmitFromTable && !currentPubNode.OmitFromTable)
                                        {
                                            TableViewModel newTableModel = AddNodeToListView(tableNode, TableFilterFlags.OnlyUsed);
                                            lstTableView.Add(newTableModel);
                                        }
                                        else if (currEntry.OmitFromTable || currentPubNode.OmitFromTable)
                                        {
                                            TableViewModel newTableModel = AddNodeToListView(tableNode, TableFilterFlags.OmitFromTOC);
                                            lstTableView.Add(newTableModel);
                                        }
                                    }
                                    else
                                    {
                                        // Any non-matching entry sets notFound even after an
                                        // earlier match, so notFound alone cannot show the node is
                                        // absent; isFound keeps the match for the check after the
                                        // loop.
                                        notFound = true;
                                    }
                                    break;
                                // OnlyUsed adds a Green model per matching, non-omitted entry and
                                // leaves both flags untouched, so the unused check after the loop
                                // never fires for this filter.
                                case TableFilterFlags.OnlyUsed:
                                    if (currentPubNode.ID == pubNodeId && (!currEntry.OmitFromTable && !currentPubNode.OmitFromTable))
                                    {
                                        TableViewModel newTableModel = AddNodeToListView(tableNode, TableFilterFlags.OnlyUsed);
                                        lstTableView.Add(newTableModel);
                                    }
                                    break;
                                // OnlyUnused adds nothing inside the loop; it only records whether
                                // any entry matched, and the check after the loop lists tables
                                // that never matched.
                                case TableFilterFlags.OnlyUnused:
                                    if (currentPubNode.ID == pubNodeId)
                                    {
                                        isFound = true;
                                        notFound = false;
                                    }
                                    else
                                    {
                                        notFound = true;
                                    }
                                    break;
                                // OmitFromTOC adds a Gray model per matching entry omitted on
                                // either the entry or the node, and like OnlyUsed never marks a
                                // table unused.
                                case TableFilterFlags.OmitFromTOC:
                                    if (currentPubNode.ID == pubNodeId)
                                    {
                                        if (currEntry.OmitFromTable || currentPubNode.OmitFromTable)
                                        {
                                            TableViewModel newTableModel = AddNodeToListView(tableNode, TableFilterFlags.OmitFromTOC);
                                            lstTableView.Add(newTableModel);
                                        }
                                    }

                                    break;

                            }
                            currEntry = currEntry.NextEntry;
                        }
                        // Example with pubNodeId 7: entries with IDs 5 then 7 give notFound false
                        // and isFound true, and entries 7 then 5 give notFound true and isFound
                        // true, so neither order adds an unused model; entries 5 and 9 give
                        // notFound true and isFound false, and the table is added with no colour.
                        if (notFound && !isFound)
                        {
                            TableViewModel newTableModel = AddNodeToListView(tableNode, TableFilterFlags.OnlyUnused);
                            lstTableView.Add(newTableModel);
                        }
                    }
                }
                // The list is fully built by this point; Task.FromResult only wraps it, so the
                // method does no asynchronous work.
                return await Task.FromResult(lstTableView);
            }
            catch (Exception ex)
            {
                Log.Error("GetFilterDataTableView", ex);
                throw ex;
            }


        }
        /// <summary>
        /// Copies the table node's name, ID, level, sort order and types into a view model and
        /// picks a display colour from filterFlag.
        /// </summary>
        private TableViewModel AddNodeToListView(ITableNode tableNode, TableFilterFlags filterFlag)
        {
            try
            {
                // A table counts as generated when it has a Word document and as rendered when it
                // has a PDF document; the two flags are set independently.
                bool isGenerated = tableNode.TableContent.WordDocument != null;
                bool isRendered = tableNode.TableContent.PdfDocument != null;
                var newNodeModel = new TableViewModel
                {
                    TableName = tableNode.Name,
                    Id = tableNode.ID,
                    VolumeId = tableNode.Volume != null ? tableNode.Volume.ID : -1,
                    TreeLevel = tableNode.Level,
                    SortOrder = tableNode.SortOrder,
                    IsGenerated = isGenerated,
                    IsRendered = isRendered,
                    TableType = tableNode.ContentType.ToString(),
                    Level = tableNode.TableType.ToString()
                };

                // Only OnlyUsed (Green) and OmitFromTOC (Gray) set a colour; AllTables,
                // SearchForTable, OnlyUnused and any other value leave Color at its default.
                switch (filterFlag)
                {
                    case TableFilterFlags.OnlyUsed:
                        newNodeModel.Color = "Green";
                        break;
                    case TableFilterFlags.OmitFromTOC:
                        newNodeModel.Color = "Gray";
                        break;
                    case TableFilterFlags.AllTables:
                        break;
                    case TableFilterFlags.SearchForTable:
                        break;
                }
                return newNodeModel;
            }
            catch (Exception ex)
            {
                Log.Error("AddNodeToListView", ex);
                throw ex;
            }
        }
        #endregion

        #region Load all Tables
        /// <summary>
        /// Lists every table node with no colour, ignoring valueFilter; useCache is passed through
        /// to the publication fetch.
        /// </summary>
        public async Task<List<TableViewModel>> LoadAllTableNodesInTableView(long pubId, int valueFilter, bool useCache, CancellationToken cancellationToken)
        {
            try
            {
                var publication = PublicationLogic.GetPublication(pubId, useCache).Result;
                var tables = publication.GetTableNodes();
                List<TableViewModel> lstTableView = new List<TableViewModel>();
                foreach (var tableNode in tables)
                {
                    // Cancellation is checked before each table and returns null rather than a
                    // partial or empty list, so callers must handle a null result.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }
                    TableViewModel newTableModel = AddNodeToListView(tableNode, TableFilterFlags.SearchForTable);
                    lstTableView.Add(newTableModel);
                }
                return await Task.FromResult(lstTableView);
            }
            catch (Exception ex)
            {
                Log.Error("LoadAllTableNodesInTableView", ex);
                throw ex;
            }
        }
        #endregion

        #region #region Table Manager Window Omit from UOC

        #region #region Table Manager Window Omit from GLOBAL
        /// <summary>
        /// Builds the tree for the global omit tab from the publication root, with a volume model
        /// list shared by every level of the recursion.
        /// </summary>
        public async Task<IList<PublicationNodeModel>> LoadOmitGlobalTab(long pubId, bool useCache = true)
        {
            try
            {
                IPublication publication = await this.PublicationLogic.GetPublication(pubId, useCache);
                IPubNode pubNode = publication.RootNode;
                var volumes = new List<VolumeObjectModel>();

                // When the publication has no volumes the list stays empty, so every volume lookup
                // in the recursion yields null.
                if (publication.Volumes != null)
                {
                    volumes = new List<VolumeObjectModel>();
                    foreach (IVolume volume in publication.Volumes)
                    {
                        volumes.Add(new VolumeObjectModel(volume));
                    }
                }
                return await GeneratePublicationNodeOmitGlobal(pubNode, volumes);
            }
            catch (Exception ex)
            {
                Log.Error("LoadOmitGlobalTab", ex);

                throw ex;
            }
        }

        /// <summary>
        /// Recursively turns each child of node into a model with its own subtree, returning only
        /// outline, document and table nodes at each level.
        /// </summary>
        private async Task<IList<PublicationNodeModel>> GeneratePublicationNodeOmitGlobal(IPubNode node, List<VolumeObjectModel> volumes)
        {
            try
            {
                List<PublicationNodeModel> pubNodes = new List<PublicationNodeModel>();
                if (node.ChildNodes != null)
                {
                    foreach (IPubNode subNode in node.ChildNodes)
                    {
                        // Before a child is modelled, its history caches are cleared and then
                        // filled from the parent's history for the current publication; a child
                        // whose history is not a PubNodeHistory is left unchanged.
                        if (node.NodeHistory != null)
                        {
                            if (subNode.NodeHistory is PubNodeHistory subNodeHistory)
                            {
                                // Both caches are reset before SetAllHistory so that values cached
                                // before the copy are not kept alongside the parent's history.
                                subNodeHistory.ResetPubNodeHistoryCache();
                                subNodeHistory.ResetJobKeyCache();
                                subNodeHistory.SetAllHistory(node.NodeHistory.NodeHistoryForCurrentPubCache);
                            }
                        }
                        // volume is null when volumes is null, the node has no volume, or no volume has this
                        // ID.
                        VolumeObjectModel volume = volumes != null && subNode.Volume != null ? volumes.Where(x => x.ID == subNode.Volume.ID).FirstOrDefault() : null;
                        // The subtree is built before the node type is checked, so the children of
                        // a node that is later dropped still have their histories reset, but their
                        // models are discarded with it.
                        PublicationNodeModel currentNode = new PublicationNodeModel(subNode, volume, ViewMode.ExpandAll)
                        {
                            Nodes = await GeneratePublicationNodeOmitGlobal(subNode, volumes),
                        };
                        // Icons are generated after the child list is assigned, using the browser
                        // service cast to the concrete PublicationBrowserLogic.
                        currentNode.Icons = currentNode.GenerateIcons(PublicationBrowserService as Pub.Framework.Logic.PublicationBrowserLogic, subNode, ViewMode.ExpandAll);
                        // Nodes of any other type are left out together with their whole subtree.
                        if (subNode is IOutlineNode || subNode is IDocumentNode || subNode is ITableNode)
                        {
                            pubNodes.Add(currentNode);
                        }
                    }
                }
                return pubNodes;
            }
            catch (Exception ex)
            {
                Log.Error("GeneratePublicationNodeOmitGlobal", ex);
                throw ex;
            }
        }
        #endregion

        #region #region Table Manager Window Omit from UOC

        /// <summary>
        /// Builds the tree for the omit tab of one table from that table's entries rather than from
        /// the publication tree.
        /// </summary>
        public async Task<IList<PublicationNodeModel>> LoadOmitTab(long pubId, long idTable, bool useCache = true)
        {
            try
            {
                IPublication publication = await this.PublicationLogic.GetPublication(pubId, useCache);
                var volumes = new List<VolumeObjectModel>();

                if (publication.Volumes != null)
                {
                    volumes = new List<VolumeObjectModel>();
                    foreach (IVolume volume in publication.Volumes)
                    {
                        volumes.Add(new VolumeObjectModel(volume));
                    }
                }
                // An ID that is not found, or that names a node which is not a table, leaves
                // selectedTable null and yields an empty list.
                ITableNode selectedTable = TableManagerService.GetSelectedTableNode(publication.RootNode, idTable) as ITableNode;
                ArrayList newData = new ArrayList();
                List<PublicationNodeModel> pubNodes = new List<PublicationNodeModel>();
                if (selectedTable != null)
                {
                    // When the table's document data cannot be read, the same empty list is
                    // returned.
                    bool result = selectedTable.GetTableDocumentData(null, out newData, true);
                    if (result)
                    {
                        TableEntryCollection newEntryCollection = CreateTableEntryCollection.Invoke();
                        newEntryCollection.InitializeTableEntryCollectionWithBool(selectedTable, newData, true);
                        List<PublicationNodeModel> newPubNodes = GeneratePublicationNodeOmit(newEntryCollection, volumes);
                        pubNodes.AddRange(newPubNodes);
                        return await Task.FromResult(pubNodes);
                    }
                }
                return await Task.FromResult(pubNodes);

            }
            catch (Exception ex)
            {
                Log.Error("LoadOmitTab", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Converts each entry whose object is a publication node into a model, recursing into the
        /// entry's children; entries holding other objects are skipped together with their
        /// children.
        /// </summary>
        private List<PublicationNodeModel> GeneratePublicationNodeOmit(TableEntryCollection TableEntryCollection, List<VolumeObjectModel> volumes = null)
        {
            try
            {
                List<PublicationNodeModel> pubNodes = new List<PublicationNodeModel>();
                foreach (Pub.Region.Core.Base.Interface.ITableEntry currEntry in TableEntryCollection)
                {
                    if (currEntry.EntryObject is IPubNode)
                    {
                        var pubNode = currEntry.EntryObject as IPubNode;
                        VolumeObjectModel volume = volumes != null && pubNode.Volume != null ? volumes.Where(x => x.ID == pubNode.Volume.ID).FirstOrDefault() : null;
                        // Each model keeps the table entry as its NodeAttribute and starts with an
                        // empty icon list instead of the browser-generated icons used in the
                        // global tab.
                        PublicationNodeModel currentNode = new PublicationNodeModel(pubNode, volume, ViewMode.ExpandAll)
                        {
                            Nodes = currEntry.HasChildren() ? GeneratePublicationNodeOmit(currEntry.Children as TableEntryCollection, volumes) : new List<PublicationNodeModel>(),
                            NodeAttribute = new TableEntryNodeModel(currEntry),
                            Icons = new List<Pub.Framework.Interface.Enums.PubTreeBitmap>()
                        };
                        // The only icon added here marks a node whose model reports it as omitted
                        // from the table of contents.
                        if (currentNode.OmitFromToc)
                            currentNode.Icons.Add(Pub.Framework.Interface.Enums.PubTreeBitmap.OmitFromToc);
                        pubNodes.Add(currentNode);

                    }
                }
                return pubNodes;
            }
            catch (Exception ex)
            {
                Log.Error("GeneratePublicationNodeOmit", ex);
                throw ex;
            }
        }

        #endregion

        #endregion

        #region #region Table Manager Window's View Tab
        /// <summary>
        /// Returns each table's name and ID for the combo box; there is no try block, so any error
        /// reaches the caller unlogged.
        /// </summary>
        public async Task<List<TableNameModel>> LoadTablesInComboBox(long pubId)
        {

            var publication = PublicationLogic.GetPublication(pubId, useCache: true).Result;
            var tables = publication.GetTableNodes();
            List<TableNameModel> viewTables = new List<TableNameModel>();
            foreach (var tableNode in tables)
            {
                var newTableView = new TableNameModel()
                {
                    TableName = tableNode.Name,
                    ID = tableNode.ID
                };

                viewTables.Add(newTableView);
            }
            return await Task.FromResult(viewTables);
        }

        /// <summary>
        /// Passes the IDs of the selected nodes, together with the publication root, to the table
        /// manager service to save global table settings.
        /// </summary>
        public async Task<bool> SaveGlobalTableNodes(SelectionNodeModel[] selectedNodes, long pubId)
        {
            try
            {
                IPubNode rootNode = PublicationLogic.GetPublication(pubId, useCache: true).Result.RootNode;
                // A missing root node returns false without calling the service.
                if (rootNode != null)
                {
                    TableManagerService.SaveGlobalTableNodes(rootNode, selectedNodes.Select(s => s.ID).ToArray());
                    return await Task.FromResult(true);
                }
                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error("SaveGlobalTableNodes", ex);
                // Errors, including an ArgumentNullException from Select when selectedNodes is
                // null, are logged and reported as false instead of being thrown.
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Locates the table by tableId and asks the table manager service to reset the global
        /// entry data of the selected node IDs; false means the table was not found or the call
        /// failed.
        /// </summary>
        public async Task<bool> ResetTableEntryDataGlobal(SelectionNodeModel[] selectedNodes, long pubId, long tableId)
        {
            try
            {
                var publication = await PublicationLogic.GetPublication(pubId, useCache: true);
                ITableNode selectedTable = TableManagerService.GetSelectedTableNode(publication.RootNode, tableId) as ITableNode;
                if (selectedTable != null)
                {
                    TableManagerService.ResetTableEntryDataGlobal(selectedTable, selectedNodes.Select(s => s.ID).ToArray());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("ResetTableEntryDataGlobal", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Same lookup as the global reset, but calls the table-level ResetTableEntryData with the
        /// selected node IDs.
        /// </summary>
        public async Task<bool> ResetTableEntryData(SelectionNodeModel[] selectedNodes, long pubId, long tableId)
        {
            try
            {
                var publication = await PublicationLogic.GetPublication(pubId, useCache: true);
                ITableNode selectedTable = TableManagerService.GetSelectedTableNode(publication.RootNode, tableId) as ITableNode;
                if (selectedTable != null)
                {
                    TableManagerService.ResetTableEntryData(selectedTable, selectedNodes.Select(s => s.ID).ToArray());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("ResetTableEntryData", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Same lookup again, resetting the entry text of the selected node IDs in that table.
        /// </summary>
        public async Task<bool> ResetTableEntryText(SelectionNodeModel[] selectedNodes, long pubId, long tableId)
        {
            try
            {
                var publication = await PublicationLogic.GetPublication(pubId, useCache: true);
                ITableNode selectedTable = TableManagerService.GetSelectedTableNode(publication.RootNode, tableId) as ITableNode;
                if (selectedTable != null)
                {
                    TableManagerService.ResetTableEntryText(selectedTable, selectedNodes.Select(s => s.ID).ToArray());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("ResetTableEntryData", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Saves the selected node IDs as the table-specific node set of the table found by
        /// idTable.
        /// </summary>
        public async Task<bool> SaveTableSpecificNodes(SelectionNodeModel[] selectedNodes, long pubId, long idTable)
        {
            try
            {
                var publication = await PublicationLogic.GetPublication(pubId, useCache: true);
                ITableNode selectedTable = TableManagerService.GetSelectedTableNode(publication.RootNode, idTable) as ITableNode;
                if (selectedTable != null)
                {
                    TableManagerService.SaveTableSpecificedNodes(selectedTable, selectedNodes.Select(s => s.ID).ToArray());
                    return await Task.FromResult(true);
                }
                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error("SaveTableSpecificNodes", ex);
                return await Task.FromResult(false);
            }
        }

        #endregion

        #region #region Regenerate tables and coverpages

        /// <summary>
        /// Option 1 recreates only missing tables and cover pages and option 2 recreates all of
        /// them; any other value returns false without fetching the publication.
        /// </summary>
        public Task<bool> ExecutesRecreateTablesCoverPages(long pubId, int option)
        {
            try
            {
                if (option == 1)
                {
                    PublicationLogic.GetPublication(pubId, useCache: true).Result.RecreateMissingTablesAndCoverPages();
                    return Task.FromResult(true);
                }
                if (option == 2)
                {
                    PublicationLogic.GetPublication(pubId, useCache: true).Result.RecreateAllTablesAndCoverPages();
                    return Task.FromResult(true);
                }
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error("ExecutesRecreateTablesCoverPages", ex);
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Reports whether regeneration may be offered: a user must be logged in, the publication
        /// and its privileges must exist and grant RegenerateTablesAndCoverPages, and the root node
        /// must have children.
        /// </summary>
        public Task<bool> IsEnabledExecutesRecreateTablesCoverPages(long pubId)
        {
            try
            {
                if (ServiceHelper.LoginService.User == null)
                {
                    return Task.FromResult(false);
                }

                var publication = PublicationLogic.GetPublication(pubId, useCache: true).Result;
                if (publication == null)
                {
                    return Task.FromResult(false);
                }

                var privilege = PublicationLogic.GetPublication(pubId, useCache: true).Result.Privileges;
                if (privilege == null)
                {
                    return Task.FromResult(false);
                }
                if (!privilege.GetPrivilege(AccessPrivileges.RegenerateTablesAndCoverPages))
                {
                    return Task.FromResult(false);
                }

                // A publication whose root node is missing or has no children has nothing to
                // regenerate.
                if (publication.RootNode == null || publication.RootNode.Count == 0)
                {
                    return Task.FromResult(false);
                }

                // result becomes true when a cover page exists, or otherwise when at least one
                // table is of type RCL or CTL; with neither it stays false.
                bool result = false;
                //check if an no table nor cover page was created
                if (publication.CoverPage == null)
                {
                    // The loop stops at the first RCL or CTL table, since one match is enough to
                    // enable the action.
                    foreach (ITable table in publication.Tables)
                    {
                        if (table.TableType == Common.Data.Interface.Enums.TableType.RCL
                            || table.TableType == Common.Data.Interface.Enums.TableType.CTL)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                else
                    result = true;
                return Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.Error("IsEnabledExecutesRecreateTablesCoverPages", ex);
                return Task.FromResult(false);
            }
        }

        #endregion



    }
}
