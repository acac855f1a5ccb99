/*
 * Serves eCTD template definitions to server code from an in-memory DataSet of all template rows
 * and a concurrent cache of resolved template objects keyed by ID. Every row query goes through
 * TemplateDataSet, which loads the rows from the repository on first use. It reloads them,
 * replacing the cache, whenever the "EctdTemplate"/"Schema Version" config value differs from the
 * version recorded at the last load. Lookup methods first collect matching cached templates, then
 * resolve only the remaining matching rows through the object generator and add them to the cache.
 * Root and node-extension template lists are built separately from the object generator's full
 * template list. UpdateEctdTemplateSchemaTimeStamp writes a new version value and drops all local
 * caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class ServerTemplateManager : ITemplateManager
    {
        /// <summary>
        /// Logger named after the declaring type, shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private IServiceHelper _serviceHelper;
        private IDBEctdTemplateRepository _dbEctdTemplateRepository;
        private IObjectGenerator _objectGenerator;
        private DataSet _dataSet;
        /// <summary>
        /// Null until CachingEctdTemplate is first read; from then on it holds the parsed setting
        /// for the life of the instance.
        /// </summary>
        private bool? _cachingEctdTemplate;
        /// <summary>
        /// Resolved templates keyed by template ID. InitializeTemplateData replaces the whole
        /// dictionary rather than clearing it, so code must read the field again after touching
        /// TemplateDataSet to reach the current cache.
        /// </summary>
        private ConcurrentDictionary<long, IEctdTemplate> _templates = new ConcurrentDictionary<long, IEctdTemplate>();

        /// <summary>
        /// Built together with _nodeExtensionTemplates by InitializeTemplates; null means not yet
        /// built or reset by UpdateEctdTemplateSchemaTimeStamp. Reloads triggered by IsOutOfDate do
        /// not reset these lists.
        /// </summary>
        private IEnumerable<ITemplate> _rootTemplates;
        private IEnumerable<ITemplate> _nodeExtensionTemplates;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper
        {
            get
            {
                // The factory is called only while no instance is held. A null result leaves the
                // field null, so the next access calls the factory again. Without an injected
                // factory the property returns null.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }

        /// <summary>
        /// Same lazy pattern as ServiceHelper. The repository supplies all template rows and the
        /// database time used for version stamps.
        /// </summary>
        protected IDBEctdTemplateRepository DBEctdTemplateRepository
        {
            get
            {
                if (_dbEctdTemplateRepository == null && GetDBEctdTemplateRepository != null)
                {
                    _dbEctdTemplateRepository = GetDBEctdTemplateRepository();
                }
                return _dbEctdTemplateRepository;
            }
        }

        /// <summary>
        /// Called for every config access. GetTemplateSchemaVersionConfig uses the returned object
        /// to look up the version entry, and UpdateEctdTemplateSchemaTimeStamp uses a fresh one to
        /// create that entry.
        /// </summary>
        [Dependency]
        public Func<IConfig> CreateConfig { get; set; }

        [Dependency]
        public Func<IObjectGenerator> GetObjectGenerator { get; set; }

        /// <summary>
        /// Turns DataRows into template objects and supplies the full template list behind
        /// RootTemplates and NodeExtensionTemplates.
        /// </summary>
        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && GetObjectGenerator != null)
                {
                    _objectGenerator = GetObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        /// <summary>
        /// Default cache or not is true except someone updates this value in config
        /// </summary>
        public bool CachingEctdTemplate
        {
            get
            {
                if (!_cachingEctdTemplate.HasValue)
                {
                    // Setting true before parsing means a missing setting, or one
                    // Convert.ToBoolean rejects such as "yes", leaves caching on; only
                    // "true"/"false" are applied. Within this class the value only gates
                    // UpdateEctdTemplateSchemaTimeStamp.
                    _cachingEctdTemplate = true;
                    var cachingConfig = ConfigurationManager.AppSettings["CachingEctdTemplate"];
                    if (cachingConfig != null)
                    {
                        try
                        {
                            _cachingEctdTemplate = Convert.ToBoolean(cachingConfig);
                        }
                        catch
                        {
                            if (Log.IsDebugEnabled) Log.Debug("Invalid CachingEctdTemplate config value: " + cachingConfig);
                        }
                    }
                }
                return _cachingEctdTemplate.Value;
            }
        }

        protected DataSet TemplateDataSet
        {
            get
            {
                // IsOutOfDate runs on every get, so each read of this property looks up the
                // version config. A reload also discards every cached template.
                if (_dataSet == null || IsOutOfDate())
                {
                    InitializeTemplateData();
                }
                return _dataSet;
            }

            // Assigning skips the version check, but the next get still reloads when the value is
            // null or out of date.
            set { _dataSet = value; }
        }

        /// <summary>
        /// Version string captured from config at the last load; IsOutOfDate compares the stored
        /// value against it.
        /// </summary>
        protected virtual string UsedTemplateVersion { get; set; }

        public ServerTemplateManager()
        {
        }

        #region Inner Management
        /// <summary>
        /// Unity calls this after construction and property injection, so the factories are already
        /// set and the rows are loaded before the manager is first used.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            InitializeTemplateData();
        }
        #endregion






        /// <summary>
        /// Delegates straight to the object generator; the result is neither read from nor added to
        /// _templates.
        /// </summary>
        public IEnumerable<IEctdTemplate> GetAllEctdTemplates()
        {
            return ObjectGenerator.GetAllEctdTemplates();
        }

        public IEctdTemplate GetEctdTemplateById<T>(long id)
            where T : class, IEctdTemplate, new()
        {
            // Concurrent calls for the same id may resolve it more than once; only one non-null
            // result is stored.
            IEctdTemplate cached;
            if (_templates.TryGetValue(id, out cached))
                return cached;
            // ResolveTemplatebyKey may reload TemplateDataSet. Because _templates is read again
            // afterwards, the result lands in whichever dictionary is current.
            var resolved = ResolveTemplatebyKey(id);
            return resolved != null ? _templates.GetOrAdd(id, resolved) : null;
        }

        public IEctdTemplate GetEctdTemplateByName<T>(string templateName)
            where T : class, IEctdTemplate, new()
        {
            // The cache is searched first, comparing Name with EqualsIgnoreCase. Only on a miss is
            // the DataSet queried, and that query matches the TemplateName column through a
            // DataTable filter.
            var result = _templates.Values.FirstOrDefault(t => t.Name.EqualsIgnoreCase(templateName));
            if (result != null)
                return result;

            result = ResolveTemplatebyName(templateName);
            if (result != null)
            {
                // TryAdd keeps any entry already stored under the same ID, but the freshly
                // resolved object is still returned.
                _templates.TryAdd(result.ID, result);
                return result;
            }
            else
            {
                if (Log.IsDebugEnabled) Log.Debug("Template Not Found with name: " + templateName);
                return null;
            }
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplates<T>(string templateType, string version)
            where T : class, IEctdTemplate, new()
        {
            // Reading TemplateDataSet before the cache matters: a reload replaces _templates, so
            // the cached keys gathered next belong to the fresh load.
            var dataSet = TemplateDataSet;
            // Get from cache
            var filteredKeys = string.Join(",", _templates.Values.Where(t => t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version)).Select(t => t.ID));
            // Example: with templates 3 and 7 cached for type "M1" and version "3.2", the final
            // filter is "TemplateKey not in (3,7) and Type = 'M1' and Version = '3.2'". Only rows
            // not yet cached are resolved.
            var filter = "Type = '" + EscapeFilterValue(templateType) + "' and Version = '" + EscapeFilterValue(version) + "'";
            if (!string.IsNullOrEmpty(filteredKeys))
                filter = "TemplateKey not in (" + filteredKeys + ") and " + filter;

            // Retrieve others and add to cache
            var rowFound = dataSet?.Tables[0].Select(filter);
            if (rowFound != null)
            {
                foreach (var row in rowFound)
                {
                    // A row the generator resolves to null is skipped and not cached, so it is
                    // selected and resolved again on the next call.
                    var t = ObjectGenerator.ResolveEctdTemplate(row);
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            // The result is a deferred query over the live cache. It is evaluated when enumerated,
            // so it reflects templates added or removed after this method returns.
            return _templates.Values.Where(t => t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version));
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory<T>(string category) where T : class, IEctdTemplate, new()
        {
            var dataSet = TemplateDataSet;
            // Get from cache
            var filteredKeys = string.Join(",", _templates.Values.Where(t => t.Category.EqualsIgnoreCase(category)).Select(t => t.ID));
            // Same cache-then-fill pattern as GetEctdTemplates, keyed on Category alone.
            var filter = "Category = '" + EscapeFilterValue(category) + "'";
            if (!string.IsNullOrEmpty(filteredKeys))
                filter = "TemplateKey not in (" + filteredKeys + ") and " + filter;

            // Retrieve others and add to cache
            var rowFound = dataSet?.Tables[0].Select(filter);
            if (rowFound != null)
            {
                foreach (var row in rowFound)
                {
                    var t = ObjectGenerator.ResolveEctdTemplate(row);
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            return _templates.Values.Where(t => t.Category.EqualsIgnoreCase(category));
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory<T>(string category, string type, string version) where T : class, IEctdTemplate, new()
        {
            var dataSet = TemplateDataSet;
            // Get from cache
            var filteredKeys = string.Join(",", _templates.Values.Where(t => t.Category.EqualsIgnoreCase(category) && t.Type.EqualsIgnoreCase(type) && t.Version.EqualsIgnoreCase(version)).Select(t => t.ID));
            // Category, type and version must all match, both in the cache query and in the row
            // filter.
            var filter = "Category = '" + EscapeFilterValue(category) + "' and Type = '" + EscapeFilterValue(type) + "' and Version = '" + EscapeFilterValue(version) + "'";
            if (!string.IsNullOrEmpty(filteredKeys))
                filter = "TemplateKey not in (" + filteredKeys + ") and " + filter;

            // Retrieve others and add to cache
            var rowFound = dataSet?.Tables[0].Select(filter);
            if (rowFound != null)
            {
                foreach (var row in rowFound)
                {
                    var t = ObjectGenerator.ResolveEctdTemplate(row);
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            return _templates.Values.Where(t => t.Category.EqualsIgnoreCase(category) && t.Type.EqualsIgnoreCase(type) && t.Version.EqualsIgnoreCase(version));
        }

        public IEctdTemplate GetEctdTemplate<T>(string category, string templateName, string type, string version)
            where T : class, IEctdTemplate, new()
        {
            // The verbatim string carries a line break and tabs into the filter expression, and
            // DataTable expressions ignore that whitespace. Only the first matching row is used,
            // and GetOrAdd calls ResolveTemplatebyKey only when that key is not cached.
            var filter = "Category = '" + EscapeFilterValue(category) + "' and TemplateName = '" + EscapeFilterValue(templateName) + @"' 
								and Type = '" + EscapeFilterValue(type) + "' and Version = '" + EscapeFilterValue(version) + "'";
            var rowFound = TemplateDataSet?.Tables[0].Select(filter);
            if (rowFound != null && rowFound.Length > 0)
            {
                var templateKey = Convert.ToInt64(rowFound[0]["TemplateKey"]);
                return _templates.GetOrAdd(templateKey, ResolveTemplatebyKey);
            }
            else
            {
                if (Log.IsDebugEnabled) Log.Debug("Template Not Found with category:" + category + "; Name:" + templateName + "; Type:" + type + "; Version:" + version);
                return null;
            }
        }

        public IEctdTemplate GetNodeExtensionTemplate<T>(string version = "1.0")
            where T : class, IEctdTemplate, new()
        {
            // The type is fixed to the literal 'NODE EXTENSION' and the version defaults to "1.0".
            // The first matching row is resolved through the cache in the same way as
            // GetEctdTemplate.
            var filter = "Type = 'NODE EXTENSION' and Version = '" + EscapeFilterValue(version) + "'";
            var rowFound = TemplateDataSet?.Tables[0].Select(filter);
            if (rowFound != null && rowFound.Length > 0)
            {
                var templateKey = Convert.ToInt64(rowFound[0]["TemplateKey"]);
                return _templates.GetOrAdd(templateKey, ResolveTemplatebyKey);
            }
            else
            {
                if (Log.IsDebugEnabled) Log.Debug("Node extension Template Not Found with Type:NODE EXTENSION; Version:" + version);
                return null;
            }
        }

        public IEctdTemplate GetParent<T>(T ectdTemplate) where T : class, IEctdTemplate, new()
        {
            // A template with no ParentTemplateNodeID is treated as a root and has no parent.
            if (string.IsNullOrEmpty(ectdTemplate.ParentTemplateNodeID))
                return null;

            // The parent is searched only among templates of the same type and version. The first
            // one listing the child's ParentTemplateNodeID in its TemplateHolderNodeIDs is
            // returned, or null.
            var templates = GetEctdTemplates<T>(ectdTemplate.Type, ectdTemplate.Version);
            var parent = templates.FirstOrDefault(t => t.TemplateHolderNodeIDs.Contains(ectdTemplate.ParentTemplateNodeID));

            return parent;
        }

        public IEnumerable<IEctdTemplate> GetChildren<T>(T ectdTemplate) where T : class, IEctdTemplate, new()
        {
            var templates = GetEctdTemplates<T>(ectdTemplate.Type, ectdTemplate.Version);
            // Inverse of GetParent: a child is any template of the same type and version whose
            // ParentTemplateNodeID is one of this template's TemplateHolderNodeIDs. The query is
            // deferred like its source.
            var children = templates.Where(t => !string.IsNullOrEmpty(t.ParentTemplateNodeID) && ectdTemplate.TemplateHolderNodeIDs.Contains(t.ParentTemplateNodeID));

            return children;
        }

        public IEctdTemplate GetEctdTemplate<T>(string category, string templateName, IEctdTemplate parentTemplate)
            where T : class, IEctdTemplate, new()
        {
            // A null parent is logged and rethrown as ArgumentNullException. Otherwise the lookup
            // reuses the parent's type and version.
            if (parentTemplate == null)
            {
                var ex = new ArgumentNullException("parentTemplate");
                Log.Error("GetEctdTemplate throws exception", ex);
                throw ex;
            }

            return GetEctdTemplate<T>(category, templateName, parentTemplate.Type, parentTemplate.Version);
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplates<T>(string templateType, string version, string parentTemplateNodeId) where T : class, IEctdTemplate, new()
        {
            var dataSet = TemplateDataSet;
            // A null parent node ID is treated as empty. The row filter uses
            // isnull(ParentTemplateNodeID, '') so rows whose column is null match an empty ID;
            // passing null or "" selects root rows from the DataSet.
            if (parentTemplateNodeId == null) parentTemplateNodeId = "";
            // Get from cache
            var filteredKeys = string.Join(",", _templates.Values.Where(t => t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version) && string.Equals(t.ParentTemplateNodeID, parentTemplateNodeId)).Select(t => t.ID));
            var filter = "Type = '" + EscapeFilterValue(templateType) + "' and Version = '" + EscapeFilterValue(version) + @"' 
									and isnull(ParentTemplateNodeID, '') = '" + EscapeFilterValue(parentTemplateNodeId) + "'";
            if (!string.IsNullOrEmpty(filteredKeys))
                filter = "TemplateKey not in (" + filteredKeys + ") and " + filter;

            // Retrieve others and add to cache
            var rowFound = dataSet?.Tables[0].Select(filter);
            if (rowFound != null)
            {
                foreach (var row in rowFound)
                {
                    var t = ObjectGenerator.ResolveEctdTemplate(row);
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            return _templates.Values.Where(t => t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version)
                                                && string.Equals(t.ParentTemplateNodeID, parentTemplateNodeId));
        }

        public IEnumerable<ITemplate> RootTemplates
        {
            get
            {
                // The lists come from the object generator's full template list, not from
                // TemplateDataSet, and are built on the first read of either property.
                if (_rootTemplates == null)
                    InitializeTemplates();

                return _rootTemplates;
            }
        }

        public IEnumerable<ITemplate> NodeExtensionTemplates
        {
            get
            {
                if (_nodeExtensionTemplates == null)
                    InitializeTemplates();

                return _nodeExtensionTemplates;
            }
        }

        /// <summary>
        /// Orders the node-extension templates by Version and takes the first. It returns null when
        /// there are none, and reading it builds the lists if needed.
        /// </summary>
        public ITemplate NodeExtensionTemplate => NodeExtensionTemplates.OrderBy(x => x.Version).FirstOrDefault();

        public ITemplateNode GetTemplateNode(IFolderNode folderNode)
        {
            if (folderNode == null)
                return null;

            // Node-extension folders map to the first root node of NodeExtensionTemplate
            // regardless of schema, or null when no such template exists.
            if (folderNode.Type == FolderType.NODE_EXTENSION)
            {
                return NodeExtensionTemplate?.RootNodes[0];
            }

            // Other folders are resolved through the root template for the folder's schema that
            // contains them, and null when none does.
            ITemplate template = GetRootTemplate(folderNode.SchemaInfo, folderNode);
            return template?.GetNode(folderNode);
        }

        public ITemplate GetRootTemplate(ISchemaInfo schemaInfo)
        {
            return GetRootTemplate(schemaInfo, null);
        }

        private ITemplate GetRootTemplate(ISchemaInfo schemaInfo, IFolderNode folderNode)
        {
            // Passing a null category returns every root template of the schema's type and
            // version; the loop then skips the METADATA and REFERENCE categories itself.
            var templates = SelectRootTemplates(schemaInfo, null);
            foreach (var template in templates)
            {
                // Work around METADATA root template
                if (StringHelper.EqualsAny(new[] { template.Category }, new[] { "METADATA", "REFERENCE" }, true, true, true))
                {
                    continue;
                }

                // folderNode is the node given to GetTemplateNode. When set, only a root
                // template whose clone contains that node is returned; templates without it are
                // skipped.
                if (folderNode != null)
                {
                    // Each candidate is cloned before GetNode is tried, so callers receive a clone
                    // rather than the instance held in RootTemplates.
                    var clone = (ITemplate)template.Clone();
                    if (clone != null)
                    {
                        var nd = clone.GetNode(folderNode);
                        if (nd != null)
                        {
                            return clone;
                        }
                        continue;
                    }
                }

                // Without a folder node, the first root template outside the skipped categories is
                // returned as a clone. If a clone above came back null, this line clones the same
                // template once more.
                return (ITemplate)template.Clone();
            }
            return null;
        }

        public ITemplate[] SelectRootTemplates(ISchemaInfo schemaInfo, string category)
        {
            var templateList = new List<ITemplate>();
            foreach (var template in RootTemplates)
            {
                // Type and version must both match the schema, and the category filters only when
                // a non-empty one is given.
                if (!StringHelper.Equals(template.Type, schemaInfo.Type, true, true, true))
                    continue;
                if (!StringHelper.Equals(template.Version, schemaInfo.Version, true, true, true))
                    continue;
                if (!StringHelper.IsNullOrEmpty(category, true))
                {
                    if (!StringHelper.Equals(template.Category, category, true, true, true))
                        continue;
                }
                templateList.Add(template);
            }
            return templateList.ToArray();
        }

        /// <summary>
        /// Update EctdTemplate Schema Version
        /// </summary>
        public void UpdateEctdTemplateSchemaTimeStamp()
        {
            // With caching turned off the method does nothing: no version is written and no local
            // cache is cleared.
            if (!CachingEctdTemplate) return;

            var config = GetTemplateSchemaVersionConfig();
            if (config != null)
            {
                // The stamp comes from the repository's clock as a 14-digit yyyyMMddHHmmss string.
                // Once the stored value differs from an instance's UsedTemplateVersion,
                // IsOutOfDate makes that instance reload on its next TemplateDataSet read.
                config.StringValue = DBEctdTemplateRepository.GetCurrentDateTime().ToString("yyyyMMddHHmmss");
                config.UpdateDb();
            }
            else
            {
                // When no entry exists yet, one is created under the same name and value name that
                // GetTemplateSchemaVersionConfig looks up, so later version checks find it.
                config = this.CreateConfig();
                config.Name = "EctdTemplate";
                config.ValueName = "Schema Version";
                config.StringValue = DBEctdTemplateRepository.GetCurrentDateTime().ToString("yyyyMMddHHmmss");
                config.Save();
            }

            // Refresh cached data
            _dataSet = null;
            // With _dataSet null, the next TemplateDataSet read reloads the rows and records the
            // new version. The root and node-extension lists are rebuilt on their next read.
            _templates.Clear();
            _rootTemplates = null;
            _nodeExtensionTemplates = null;
        }

        public IEctdTemplate GetEctdTemplateByIdNoCache<T>(long id) where T : class, IEctdTemplate, new()
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public void AddCacheTemplate(IEctdTemplate ectdTemplate)
        {
            // TryAdd leaves an existing entry with the same ID in place. The added template is
            // dropped by the next reload, which replaces the dictionary.
            _templates.TryAdd(ectdTemplate.ID, ectdTemplate);
        }

        public List<IEctdTemplate> GetCacheTemplate()
        {
            // Returns a snapshot list, so later cache changes are not reflected in it.
            return _templates.Values.ToList();
        }

        public DataSet GetDataSetTemplate()
        {
            // Returns the field as is, without the out-of-date check. It is null before the first
            // load and after UpdateEctdTemplateSchemaTimeStamp.
            return _dataSet;
        }

        public DataSet GetAllDBTemplates()
        {
            // Queries the repository again on each call. The result is not stored and does not
            // touch the cache.
            return DBEctdTemplateRepository.RetrieveAll();
        }


        private void InitializeTemplates()
        {
            var rootTemplates = new List<ITemplate>();
            var nodeExtensionTemplates = new List<ITemplate>();
            var templates = GetAllEctdTemplates();
            foreach (var template in templates)
            {
                // A template can land in both lists when it has no parent node ID and is also a
                // node extension.
                if (StringHelper.IsNullOrEmpty(template.ParentTemplateNodeID, true))
                    rootTemplates.Add(template);

                if (template.IsNodeExtension)
                    nodeExtensionTemplates.Add(template);
            }

            _rootTemplates = rootTemplates;
            _nodeExtensionTemplates = nodeExtensionTemplates;
        }

        protected void InitializeTemplateData()
        {
            // The rows are replaced and a new empty cache dictionary is created, so all template
            // objects from the previous load are dropped together.
            _dataSet = DBEctdTemplateRepository.RetrieveAll();
            _templates = new ConcurrentDictionary<long, IEctdTemplate>();

            // The TemplateKey primary key is what allows ResolveTemplatebyKey to use Rows.Find.
            _dataSet.Tables[0].PrimaryKey = new DataColumn[] { _dataSet.Tables[0].Columns["TemplateKey"] };

            try
            {
                // Config failures are logged and swallowed so the rows still load.
                // UsedTemplateVersion then keeps its previous value.
                var config = GetTemplateSchemaVersionConfig();
                if (config != null && config.DataModel != null)
                {
                    UsedTemplateVersion = config.DataModel.StringValue;
                    Log.Info("Current Template version is " + UsedTemplateVersion);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get template version config", ex);
            }
        }

        protected IConfig GetTemplateSchemaVersionConfig()
        {
            return this.CreateConfig().GetConfig("EctdTemplate", "Schema Version");
        }

        protected virtual bool IsOutOfDate()
        {
            try
            {
                var config = GetTemplateSchemaVersionConfig();
                if (config != null && config.DataModel != null)
                {
                    // string.Compare is case-sensitive, and any difference counts as out of date,
                    // including a null used version against a stored value. A missing config or an
                    // exception returns false, so no reload happens.
                    var outOfDate = string.Compare(UsedTemplateVersion, config.DataModel.StringValue) != 0;
                    if (outOfDate) Log.Info("Template version is out of date. Used: " + UsedTemplateVersion + " - Current: " + config.DataModel.StringValue);
                    return outOfDate;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get template version config", ex);
            }

            return false;
        }

        private IEctdTemplate ResolveTemplatebyKey(long id)
        {
            // A missing key returns null.
            var row = TemplateDataSet.Tables[0].Rows.Find(id);
            return row != null ? ObjectGenerator.ResolveEctdTemplate(row) : null;
        }

        private IEctdTemplate ResolveTemplatebyName(string templateName)
        {
            // Only the first row with that TemplateName is resolved. There is no type or version
            // filter, so when several rows share a name the row order decides which is returned.
            var rowFound = TemplateDataSet.Tables[0].Select("TemplateName = '" + EscapeFilterValue(templateName) + "'");
            return rowFound != null && rowFound.Length > 0 ? ObjectGenerator.ResolveEctdTemplate(rowFound[0]) : null;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so values can sit inside quoted filter literals: "it's"
            // becomes "it''s". A null value stays null and concatenates as empty text, so the
            // filter then compares with ''.
            return value?.Replace("'", "''");
        }

        public void RefreshCacheAsync()
        {
            // we do not need to implement this method for server
        }
    }
}
