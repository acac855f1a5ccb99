/*
 * Builds a view model of a publication's table options and writes edits from that model back to
 * the publication. InitializeTableData scans the publication's tables to set visibility flags and
 * turns edit flags off for NEES output or locked or grouped volumes. It then builds one option
 * item for every TableType and TableContentType pair, plus the module ranges with a checked state
 * per module. On save, SaveTable and SaveTableProperties both merge the edited items into a clone
 * of the publication's tables through ConvertTableOption and update module ranges through
 * ConverModuleRange. SaveTable swaps in the whole merged collection, while SaveTableProperties
 * reconciles it type by type in SaveTableType, inserting, deleting or updating database rows and
 * table nodes. Services come from Unity-injected factory properties, each cached on first use.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// All state is per instance: each lazily resolved service is cached in a private field of this
    /// object, so separate instances ask their factories separately.
    /// </summary>
    public class PubOptionTableLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ITableNode _tableNode;
        [Dependency]
        public Func<ITableNode> GetTableNodeService { get; set; }
        /// <summary>
        /// On first access the injected factory is called and its result cached; if no factory was
        /// injected the property returns null and keeps trying on later reads.
        /// </summary>
        protected ITableNode TableNodeService => (_tableNode == null && GetTableNodeService != null) ? _tableNode = GetTableNodeService() : _tableNode;


        private ITable _createTab;
        [Dependency]
        public Func<ITable> GetCreateTabService { get; set; }
        /// <summary>
        /// A separate injection point from GetCreateTableService even though both produce ITable;
        /// ConverToITable calls this factory directly rather than going through the cached
        /// property.
        /// </summary>
        protected ITable CreateTabService => (_createTab == null && GetCreateTabService != null) ? _createTab = GetCreateTabService() : _createTab;

        private TemplateLogic _templateLogic;
        [Dependency]
        public Func<TemplateLogic> GetTemplateService { get; set; }
        /// <summary>
        /// Used by ConverToITable to resolve master pages and table templates by ID.
        /// </summary>
        protected TemplateLogic TemplateLogicService => (_templateLogic == null && GetTemplateService != null) ? _templateLogic = GetTemplateService() : _templateLogic;

        private IModule _createModule;
        [Dependency]
        public Func<IModule> GetCreateModuleService { get; set; }
        /// <summary>
        /// CreateModules on this service supplies the full module list used when reading and saving
        /// module ranges.
        /// </summary>
        protected IModule CreateModuleService => (_createModule == null && GetCreateModuleService != null) ? _createModule = GetCreateModuleService() : _createModule;

        private ITable _createTable;
        [Dependency]
        public Func<ITable> GetCreateTableService { get; set; }
        /// <summary>
        /// CreateNewTable invokes the GetCreateTableService factory directly, so each missing table
        /// combination asks the factory again instead of reusing this cached instance.
        /// </summary>
        protected ITable CreateTableService => (_createTable == null && GetCreateTableService != null) ? _createTable = GetCreateTableService() : _createTable;
        public PubOptionTableLogic()
        {
        }
        /// <summary>
        /// Awaits InitializeTableData and wraps its result in an already completed task, so callers
        /// get the same model.
        /// </summary>
        public async Task<PubOptionTableModel> GetTableData(IPublication publication)
        {
            return await Task.FromResult(await InitializeTableData(publication));
        }

        /// <summary>
        /// Runs synchronously in practice; the only await is on Task.FromResult. The result depends
        /// on the publication's tables, output type, volumes and PubOptions.
        /// </summary>
        public async Task<PubOptionTableModel> InitializeTableData(IPublication publication)
        {
            // A null location becomes an empty string in the model; SaveTableProperties turns an
            // empty string back into null.
            string tableLocation = (publication.TableLocation == null) ? string.Empty : publication.TableLocation;
            string warningMessage = string.Empty;

            // is there a TOC defined
            bool tableTocVisible = false;

            // is there a TOF defined
            bool tableTofVisible = false;

            // is there a TOT defined
            bool tableTotVisible = false;

            // is there a TOI defined
            bool tableToiVisible = false;

            // is there a TOE defined
            bool tableToeVisible = false;

            // is there a TOC-CASE defined
            bool tableTocCaseVisible = false;


            // Every edit flag starts enabled and is only switched off below, by NEES output or by
            // locked or grouped volumes.
            bool tableLocationEnabled = true;
            bool suppressFirstTableEnabled = true;
            bool tableNumberEnabled = true;
            bool tableAddParentNodeEnabled = true;
            bool tableIgnoreEmptyOutlinesEnabled = true;
            bool tableUseShortNodeTitleEnabled = true;

            // Repeated table types just set the same flag again. Types with no case in the switch
            // leave every visibility flag unchanged.
            foreach (ITable table in publication.Tables)
            {
                // Each case sets one fixed flag, for example VolumeTOC sets the TOI flag and
                // VolumeTOF sets the TOC-CASE flag.
                switch (table.TableType)
                {
                    case TableType.OverallTOC:
                        tableTocVisible = true;
                        break;
                    case TableType.VolumeTOC:
                        tableToiVisible = true;
                        break;
                    case TableType.TOF:
                        tableTofVisible = true;
                        break;
                    case TableType.VolumeTOF:
                        tableTocCaseVisible = true;
                        break;
                    case TableType.TOT:
                        tableTotVisible = true;
                        break;
                    case TableType.TOE:
                        tableToeVisible = true;
                        break;
                }
            }

            // This test reads PubOptions.OutputType, while the NEES overall flag further down
            // reads publication.OutputType.
            if (publication.PubOptions.OutputType == OutputType.NEES)
            {
                tableToiVisible = false;


                tableIgnoreEmptyOutlinesEnabled = false;

            }




            bool tableDoNotLinkExtraColumnsEnabled = tableIgnoreEmptyOutlinesEnabled;
            // The extra number column is offered only when a TOT table exists.
            bool extraNumberColumnEnabled = tableTotVisible;

            // The cast needs the concrete VolumeCollection type; any other implementation throws
            // InvalidCastException here.
            VolumeCollection volumeCollectionOption = (VolumeCollection)publication.Volumes;
            // Locked or grouped volumes disable every edit flag and set the warning, but leave the
            // visibility flags as the scan found them.
            if (volumeCollectionOption.ContainsLockedOrGroupedVolumes == true)
            {
                warningMessage = "Unlock/Ungroup all volumes to add or remove Tables";
                tableLocationEnabled = false;
                suppressFirstTableEnabled = false;
                tableIgnoreEmptyOutlinesEnabled = false;
                tableUseShortNodeTitleEnabled = false;
                tableNumberEnabled = false;
                tableAddParentNodeEnabled = false;
                tableDoNotLinkExtraColumnsEnabled = false;
            }

            bool isNeesOverallEnabled = publication.OutputType == OutputType.NEES;
            // Outside NEES output the model always reports false, whatever value is stored in
            // PubOptions.
            bool neesOverallTOC = isNeesOverallEnabled? publication.PubOptions.NeesOverallTOC : false;

            // Option items are built from a clone of the tables collection rather than from
            // publication.Tables itself.
            TableCollection tableOption = (TableCollection)((TableCollection)publication.Tables).Clone();
            var tablePubOptionMode = new TableOptionModel(GetTableOptionItems(tableOption, publication));

            
            // The stored bookmark option is shifted down by one and clamped at zero, e.g. stored 2
            // gives 1, stored 1 gives 0, and stored 0 gives max(-1, 0) = 0; SaveTableProperties
            // adds the one back.
            return await Task.FromResult(new PubOptionTableModel(
                tableLocation: tableLocation,
                supressFirstTable: publication.PubOptions.SupressFirstTable,
                countTablePage: publication.PubOptions.CountTablePage,
                tableTocVisible,
                tableTofVisible,
                tableTotVisible,
                tableToiVisible,
                tableToeVisible,
                tableTocCaseVisible,
                tableTotVisible,
                neesOverallTOC,
                enableGenerateTableBookmarks: publication.PubOptions.GenerateTableBookmarks,
                tableBookmarkOptions: Math.Max((int)publication.PubOptions.TableBookmarkOptions - 1, 0),
                tableLocationEnabled,
                suppressFirstTableEnabled,
                tableNumberEnabled,
                tableIgnoreEmptyOutlinesEnabled,
                tableAddParentNodeEnabled,
                tableUseShortNodeTitleEnabled,
                tableDoNotLinkExtraColumnsEnabled,
                 isNeesOverallEnabled,
                extraNumberColumnEnabled,
                GetModuleRanges(publication),
                warningMessage: warningMessage,
                tableOption: tablePubOptionMode
            ));
        }
        /// <summary>
        /// Produces one model per module range in a clone of PubOptions.ModuleRanges. The range's
        /// ToString value becomes its name, which ConverModuleRange later uses to match the range
        /// on save.
        /// </summary>
        private List<ModuleRangeModel> GetModuleRanges(IPublication publication)
        {
            try
            {
                List<ModuleRangeModel> list = new List<ModuleRangeModel>();

                foreach (IModuleRange moduleRange in (ModuleRangeCollection)((ModuleRangeCollection)publication.PubOptions.ModuleRanges).Clone())
                {
                    string name = moduleRange.ToString();
                    bool useAll = moduleRange.UseAll;
                    // The range's own first module is wrapped with its checked flag always false;
                    // only the module list below carries real checked states.
                    ModuleRangeItemModel firstModule = new ModuleRangeItemModel(moduleRange.Module.ToString(), false, moduleRange.Module.Number);
                    List<ModuleRangeItemModel> modules = GetModuleList(moduleRange);
                    ModuleRangeModel module = new ModuleRangeModel(name, useAll, modules, firstModule);
                    list.Add(module);
                }

                return list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists every module from CreateModules, not just those in the range, and marks an item
        /// checked when the range's UseModules contains that module number. The module list is
        /// fetched again for each range.
        /// </summary>
        private List<ModuleRangeItemModel> GetModuleList(IModuleRange moduleRange)
        {
            CollectionBase modules = CreateModuleService.CreateModules();
            List<ModuleRangeItemModel> list = new List<ModuleRangeItemModel>();
            foreach (IModule module in modules)
            {
                bool isChecked = ((ModuleCollection)moduleRange.UseModules).Contains(module.Number);
                ModuleRangeItemModel moduleRangeItem = new ModuleRangeItemModel(module.ToString(), isChecked, module.Number);
                list.Add(moduleRangeItem);
            }
            return list;
        }

        /// <summary>
        /// Yields one item per TableType and TableContentType pair, so T types and C content types
        /// give T×C items whether or not tables exist.
        /// </summary>
        private List<TableOptionItemModel> GetTableOptionItems(TableCollection tableOption, IPublication publication)
        {
            List<TableOptionItemModel> items = new List<TableOptionItemModel>();
            foreach (TableType tableType in Enum.GetValues(typeof(TableType)))
            {
                // GetTablesWithType narrows to one type, and the result is cloned before lookups.
                TableCollection tables = (TableCollection)((TableCollection)tableOption.GetTablesWithType(tableType)).Clone();
                foreach (TableContentType tableContentType in Enum.GetValues(typeof(TableContentType)))
                {
                    List<TableRuleObjectModel> tableRuleList = null;
                    var table = tables.GetSingleTableWithContentType(tableContentType);
                    // A missing combination gets a fresh, unsaved table so the editor still shows
                    // a row for it; that row carries a null rule list.
                    if (table == null)
                    {
                        table = CreateNewTable(table, tableType, tableContentType, publication);
                    }
                    else
                    {
                        tableRuleList = GetTableRule(table);
                    }

                    TableOptionItemModel itemModel = new TableOptionItemModel(table, tableRuleList);
                    items.Add(itemModel);

                }

            }

            return items;
        }

        /// <summary>
        /// Returns null when the table has no rule collection and an empty list when the collection
        /// has no rules, so callers see two different empty results.
        /// </summary>
        private List<TableRuleObjectModel> GetTableRule(ITable table)
        {
            var tableRuleObjectModel = new List<TableRuleObjectModel>();
            if (table.MatchRules == null)
            {
                return null;
            }

            foreach (ITableMatchRule item in table.MatchRules)
            {
                var tableRuleObject = new TableRuleObjectModel(item);
                tableRuleObjectModel.Add(tableRuleObject);
            }
            return tableRuleObjectModel;
        }

        /// <summary>
        /// The table argument is replaced by a new instance from the factory, which only gets its
        /// type, content type and publication set. Nothing is written to the database here.
        /// </summary>
        private ITable CreateNewTable(ITable table, TableType tableType, TableContentType tableContentType, IPublication publication)
        {
            table = this.GetCreateTableService();
            table.TableType = tableType;
            table.TableContentType = tableContentType;
            table.Publication = publication;
            return table;
        }

        /// <summary>
        /// The model's tables are merged first, then, only when no template is given, stored rows
        /// of the current tables are deleted before the merged collection replaces
        /// publication.Tables.
        /// </summary>
        public void SaveTable(ref IPublication publication, IPublication template, PubOptionTableModel tableModel)
        {
            try
            {
                // ConvertTableOption also filters tableModel.TableOption.Tables to enabled items
                // in place, so the caller's model changes too.
                TableCollection tables = ConvertTableOption(publication, tableModel.TableOption);

                // Delete existing db records
                if (template == null && publication.Tables != null && publication.Tables.Count > 0)
                {
                    // Tables whose ID is not positive are skipped and get no DeleteDb call.
                    foreach (ITable table in publication.Tables)
                    {
                        if (table.ID > 0)
                        {
                            table.DeleteDb();

                        }
                    }
                }

                // Save changes
                publication.Tables = tables;


                // The location is copied as given, including an empty string, unlike
                // SaveTableProperties, which stores null for empty.
                publication.TableLocation = tableModel.TableLocation;
                publication.PubOptions.SupressFirstTable = tableModel.SupressFirstTable;
                publication.PubOptions.CountTablePage = tableModel.CountTablePage;

                publication.PubOptions.ModuleRanges = ConverModuleRange(publication.PubOptions.ModuleRanges, tableModel.ModuleRanges);
                // NeesOverallTOC is stored only when the model says the option was enabled;
                // otherwise false is written.
                publication.PubOptions.NeesOverallTOC = tableModel.IsEnableNeesOverallTOC ? tableModel.NeesOverallTOC : false;
            }
            catch (Exception ex)
            {
                Log.Error("SaveTable throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike SaveTable, this reconciles tables with the database type by type, and it also
        /// applies the bookmark settings and the first-volume table.
        /// </summary>
        public void SaveTableProperties(ref IPublication publication, PubOptionTableModel tableModel)
        {
            // Save publication table location
            if (publication.TableLocation == null)
            {
                // A null stored location stays null when the model holds an empty string, e.g.
                // stored null and model "" leaves null, while model "A" stores "A".
                if (tableModel.TableLocation != string.Empty)
                {
                    publication.TableLocation = tableModel.TableLocation;
                }
            }
            else
            {
                // An empty model location clears a stored location to null; a different non-empty
                // value replaces it.
                if (tableModel.TableLocation == string.Empty)
                {
                    publication.TableLocation = null;
                }

                else if (publication.TableLocation != tableModel.TableLocation)
                {
                    publication.TableLocation = tableModel.TableLocation;
                }
            }

            // Save publication tables
            TableCollection tablesOption = ConvertTableOption(publication, tableModel.TableOption);

            // Names are parsed back to enum values so SaveTableType runs once per declared
            // TableType.
            string[] tableTypes = Enum.GetNames(typeof(TableType));
            foreach (string tableType in tableTypes)
            {
                SaveTableType(ref publication, (TableType)Enum.Parse(typeof(TableType), tableType), tablesOption);
            }

            publication.PubOptions.SupressFirstTable = tableModel.SupressFirstTable;
            // The volume table is deleted or created on every save, not just when the suppress
            // flag changes, and only for the first volume; a publication without volumes is left
            // alone.
            if (tableModel.SupressFirstTable)
            {
                // Delete volume tables
                if (publication.Volumes.Count > 0)
                {
                    // Delete volume table for first volume only
                    IVolume firstVolume = ((VolumeCollection)publication.Volumes).GetFirst();
                    firstVolume.DeleteVolumeTable(false);
                }
            }
            else
            {
                if (publication.Volumes.Count > 0)
                {
                    // Create volume table for first volume only
                    IVolume firstVolume = ((VolumeCollection)publication.Volumes).GetFirst();
                    firstVolume.CreateVolumeTable(false);
                }
            }

            publication.PubOptions.CountTablePage = tableModel.CountTablePage;


            publication.PubOptions.ModuleRanges = ConverModuleRange(publication.PubOptions.ModuleRanges, tableModel.ModuleRanges);
            publication.PubOptions.NeesOverallTOC = tableModel.IsEnableNeesOverallTOC? tableModel.NeesOverallTOC : false;
            publication.PubOptions.GenerateTableBookmarks = tableModel.GenerateTableBookmarks;
            // Reverses the shift done when reading, e.g. model index 0 becomes BookmarkOptions
            // value 1.
            publication.PubOptions.TableBookmarkOptions = ((BookmarkOptions)(tableModel.TableBookmarkOptions + 1));
        }

        /// <summary>
        /// Update Module Range is check/be uncheck
        /// </summary>
        /// <param name="ModuleRangeOrigins"></param>
        /// <param name="moduleRangeModels"></param>
        /// <returns></returns>
        private CollectionBase ConverModuleRange(CollectionBase ModuleRangeOrigins, List<ModuleRangeModel> moduleRangeModels)
        {
            // Matches each stored range to a model by name using ToString, so ranges without a
            // matching model keep their settings. For each module, an active model item adds the
            // module if it is missing, and a missing or inactive item removes it if present. The
            // stored collection is changed in place and returned.
            CollectionBase modules = CreateModuleService.CreateModules();
            foreach (IModuleRange moduleRange in ModuleRangeOrigins)
            {
                // Find returns the first model with the name, so with duplicate names later models
                // are ignored.
                var moduleRangeModel = moduleRangeModels.Find(x => x.Name.Equals(moduleRange.ToString()));
                if (moduleRangeModel != null)
                {
                    moduleRange.UseAll = moduleRangeModel.UseAll;
                    foreach (IModule module in modules)
                    {
                        bool isCheck = ((ModuleCollection)moduleRange.UseModules).Contains(module.Number);
                        var moduleItem = moduleRangeModel.UseModules.Find(x =>
                        x.Number.Equals(module.Number) && x.Active.Equals(true));

                        // Only differences change the collection, so a module already in the
                        // wanted state is not added twice or removed.
                        if (moduleItem != null && !isCheck)
                        {
                            ((ModuleCollection)moduleRange.UseModules).Add(module);
                        }
                        else if (moduleItem == null && isCheck)
                        {
                            ((ModuleCollection)moduleRange.UseModules).Remove(module.Number);
                        }
                    }
                    ((ModuleCollection)moduleRange.UseModules).Sort();
                }
            }


            return ModuleRangeOrigins;
        }

        /// <summary>
        /// Convert from TableOptionModel to IPublication.
        /// </summary>
        /// <param name="publication"></param>
        /// <param name="tableOption"></param>
        /// <returns></returns>
        private TableCollection ConvertTableOption(IPublication publication, TableOptionModel tableOption)
        {
            // Starts from a clone of the stored tables and removes every type that has no enabled
            // item or has a changed item. Enabled items whose type and content pair is then
            // missing are built from the model and added.
            bool isExist, isModified;
            TableCollection tables = (TableCollection)((TableCollection)publication.Tables).Clone();

            // Disabled items are dropped from the caller's model itself before any comparison, so
            // they count as absent.
            tableOption.Tables = tableOption.Tables.Where(x => x.IsEnabled).ToList();
            foreach (TableType tableType in Enum.GetValues(typeof(TableType)))
            {
                isExist = tableOption.Tables.Any(x => x.TableType.Equals(tableType));
                isModified = tableOption.Tables.Any(x => x.TableType.Equals(tableType) && x.IsChange);

                // E.g. a stored TOC with no enabled TOC item is removed; an enabled TOC item
                // flagged IsChange also removes it so it is rebuilt from the model; an unchanged
                // item keeps the stored table. Removal is by type, not by content type.
                if (tables.Contains(tableType) && (!isExist || isModified))
                {
                    tables.Remove(tableType);
                }
            }

            if (tableOption.Tables != null)
            {
                foreach (TableOptionItemModel item in tableOption.Tables)
                {
                    // Kept stored tables block re-adding the same type and content pair, so only
                    // removed or new pairs are built from the model.
                    isExist = tables.Contains(item.TableType, item.TableContentType);
                    if (!isExist)
                    {
                        ITable table = ConverToITable(publication, item);
                        tables.Add(table);
                    }
                }
            }

            return tables;
        }

        /// <summary>
        /// Master page and template are looked up by ID through TemplateLogicService. A new table
        /// comes straight from the GetCreateTabService factory and is not saved here.
        /// </summary>
        private ITable ConverToITable(IPublication publication, TableOptionItemModel tableOptionItem)
        {
            IMasterPage masterPage = this.TemplateLogicService.GetMasterPageId(tableOptionItem.MasterPageID);
            ITableTemplate tableTemplate = this.TemplateLogicService.GetTableTemplateById(tableOptionItem.TableTemplateID);
            ITable table = this.GetCreateTabService();
            // A null format string from the model is stored as an empty string.
            table.FormatString = tableOptionItem.FormatString == null ? "" : tableOptionItem.FormatString;
            table.MasterPage = masterPage;
            table.Publication = publication;
            table.TableTemplate = tableTemplate;
            table.TableType = tableOptionItem.TableType;
            table.UseNodeNumber = tableOptionItem.UseNodeNumber;

            table.AddParentNode = tableOptionItem.AddParentNode;
            table.IncludeTableNodes = tableOptionItem.IncludeTableNodes;
            table.DoNotLinkExtraColumns = tableOptionItem.DoNotLinkExtraColumns;
            table.IgnoreEmptyOutlineNodes = tableOptionItem.IgnoreEmptyOutlineNodes;
            table.UseShortNodeTitle = tableOptionItem.UseShortNodeTitle;
            table.TableContentType = tableOptionItem.TableContentType;

            // Rules become null when the model has none, matching GetTableRule's null on read.
            table.MatchRules = ConverModelToTableRule(tableOptionItem);

            return table;
        }

        /// <summary>
        /// Returns null for both a null and an empty rule list, so an empty collection is never
        /// assigned to a table.
        /// </summary>
        private TableMatchRules ConverModelToTableRule(TableOptionItemModel tableOptionItem)
        {
            TableMatchRules tableMatchRules = new TableMatchRules();
            if (tableOptionItem.MatchRules == null || tableOptionItem.MatchRules.Count == 0)
            {
                return null;
            }

            foreach (TableRuleObjectModel item in tableOptionItem.MatchRules)
            {
                var tableRule = new TableMatchRule(item.RuleType, item.MatchAction, item.MatchString, item.IgnoreCase, item.IsSimpleRule);
                tableMatchRules.Add(tableRule);
            }

            return tableMatchRules;
        }



        /// <summary>
        /// For one table type, compares stored tables with the merged ones per content type:
        /// inserts new tables and builds their nodes, deletes dropped tables with their nodes, and
        /// updates changed fields of tables present on both sides.
        /// </summary>
        private void SaveTableType(ref IPublication publication, TableType tocType, CollectionBase tablesOption)
        {
            TableCollection tablesOptionCollection = (TableCollection)tablesOption;

            TableCollection currentCollection = (TableCollection)((TableCollection)publication.Tables).GetTablesWithType(tocType);
            TableCollection newCollection = (TableCollection)tablesOptionCollection.GetTablesWithType(tocType);

            ArrayList contentTypes = new ArrayList(Enum.GetNames(typeof(TableContentType)));
            // Content types are processed in reverse of their declared order.
            contentTypes.Reverse();
            foreach (var item in contentTypes)
            {
                TableContentType contentType = (TableContentType)Enum.Parse(typeof(TableContentType), item.ToString());
                // The null-conditional lookups treat a null collection as having no table of that
                // content type.
                ITable currentTable = currentCollection?.GetSingleTableWithContentType(contentType);
                ITable newTable = newCollection?.GetSingleTableWithContentType(contentType);

                if (currentTable == null) // Currently table does not exist
                {
                    if (newTable != null) // Add table to db
                    {
                        // The row is inserted before the table joins publication.Tables and before
                        // nodes are built, so node creation sees the saved table.
                        newTable.InsertDb();

                        TableCollection publicationTables = (TableCollection)publication.Tables;
                        if (publicationTables != null)
                        {
                            publicationTables.Add(newTable);
                            publication.Tables = publicationTables;
                        }

                        // Only VolumeTOC and OverallTOC tables get nodes created at insert time;
                        // other types are inserted without nodes.
                        if (tocType == TableType.VolumeTOC)
                        {
                            this.TableNodeService.CreateAllVolumeTableNodeWithType(publication, contentType, showMessageIfError: true);
                        }
                        else if (tocType == TableType.OverallTOC)
                        {
                            this.TableNodeService.CreateOverallTableNode(publication, contentType, showMessageIfError: true);
                        }
                    }
                }
                else // Existing table checked
                {
                    if (newTable == null) // Delete table from db
                    {
                        // Delete TableNodes from db
                        this.TableNodeService.RemoveAllTableNodes(publication, tocType, contentType);

                        // Delete table from db
                        currentTable.DeleteDb();

                        TableCollection publicationTables = (TableCollection)publication.Tables;
                        if (publicationTables != null)
                        {
                            publicationTables.Remove(currentTable);
                            publication.Tables = publicationTables;
                        }
                    }
                    else
                    {
                        // Fields are compared one by one, and UpdateDb runs only when at least one
                        // differs, so unchanged tables cause no write.
                        bool isModified = false;
                        if (currentTable.FormatString != newTable.FormatString)
                        {
                            currentTable.FormatString = newTable.FormatString;
                            isModified = true;
                        }
                        if (currentTable.UseNodeNumber != newTable.UseNodeNumber)
                        {
                            currentTable.UseNodeNumber = newTable.UseNodeNumber;
                            isModified = true;
                        }
                        // A template is only ever replaced, never cleared: a null new template
                        // leaves the stored one in place.
                        if (newTable.TableTemplate != null && (currentTable.TableTemplate == null || currentTable.TableTemplate.ID != newTable.TableTemplate.ID))
                        {
                            currentTable.TableTemplate = newTable.TableTemplate;
                            isModified = true;
                        }
                        if (currentTable.AddParentNode != newTable.AddParentNode)
                        {
                            currentTable.AddParentNode = newTable.AddParentNode;
                            isModified = true;
                        }
                        if (currentTable.IgnoreEmptyOutlineNodes != newTable.IgnoreEmptyOutlineNodes)
                        {
                            currentTable.IgnoreEmptyOutlineNodes = newTable.IgnoreEmptyOutlineNodes;
                            isModified = true;
                        }
                        if (currentTable.IncludeTableNodes != newTable.IncludeTableNodes)
                        {
                            currentTable.IncludeTableNodes = newTable.IncludeTableNodes;
                            isModified = true;
                        }

                        if (currentTable.UseShortNodeTitle != newTable.UseShortNodeTitle)
                        {
                            currentTable.UseShortNodeTitle = newTable.UseShortNodeTitle;
                            isModified = true;
                        }

                        // Rule collections are compared with != rather than rule by rule.
                        if (currentTable.MatchRules != newTable.MatchRules)
                        {
                            currentTable.MatchRules = newTable.MatchRules;
                            isModified = true;
                        }

                        if (currentTable.DoNotLinkExtraColumns != newTable.DoNotLinkExtraColumns)
                        {
                            currentTable.DoNotLinkExtraColumns = newTable.DoNotLinkExtraColumns;
                            isModified = true;
                        }


                        // Unlike the template, a null new master page clears the stored one, and a
                        // master page with the same ID counts as unchanged.
                        if (currentTable.MasterPage == null)
                        {
                            if (newTable.MasterPage != null)
                            {
                                currentTable.MasterPage = newTable.MasterPage;
                                isModified = true;
                            }
                        }
                        else
                        {
                            if (newTable.MasterPage == null)
                            {
                                currentTable.MasterPage = null;
                                isModified = true;
                            }
                            else if (currentTable.MasterPage.ID != newTable.MasterPage.ID)
                            {
                                currentTable.MasterPage = newTable.MasterPage;
                                isModified = true;
                            }
                        }

                        if (isModified)
                        {
                            currentTable.UpdateDb();
                        }
                    }
                }
            }
        }
    }
}
