/*
 * Loads the eCTD template table from the database, or from an XML copy on local disk, and turns
 * its rows into template objects that are kept in memory by template ID. Unity sets up the
 * instance: it injects the factory properties, then calls Initialize, which builds the in-memory
 * cache and loads the DataSet. Every query first gathers matching templates that are already
 * cached, then reads only the remaining rows through DataTable.Select, resolves them with the
 * object generator and adds them to the cache. A schema-version timestamp kept in configuration is
 * part of the disk file name, so changing the timestamp makes the next load read the database
 * again.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;
using System.IO;
using System.Configuration;
using System.Security.Permissions;
using System.Security;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Holds two layers of data: the filtered template DataSet (_dataSet) and the template objects
    /// resolved from its rows (_templates). Most query methods assume Initialize has already
    /// created _templates.
    /// </summary>
    public class TemplateManager : ITemplateManager
    {
        /// <summary>
        /// Logger for the concrete declaring type; debug messages are built only when debug logging
        /// is enabled.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IServiceHelper _serviceHelper;
        private ITrsApplication _trsApplication;
        private IDBEctdTemplateRepository _dbEctdTemplateRepository;
        private IConfig _config;
        private IObjectGenerator _objectGenerator;
        private DataSet _dataSet;
        /// <summary>
        /// Resolved template objects keyed by template ID (the TemplateKey column). Concurrent, so
        /// lookups and TryAdd/GetOrAdd can run alongside the background refresh.
        /// </summary>
        private ConcurrentDictionary<long, IEctdTemplate> _templates;
        /// <summary>
        /// Null until CachingEctdTemplate is first read; after that it holds the parsed setting.
        /// </summary>
        private bool? _cachingEctdTemplate;
        /// <summary>
        /// Built lazily by InitializeTemplates from ObjectGenerator, not from _dataSet, and only
        /// rebuilt while the field is null.
        /// </summary>
        private IEnumerable<ITemplate> _rootTemplates;
        private IEnumerable<ITemplate> _nodeExtensionTemplates;
        /// <summary>
        /// Guards loading and replacing _dataSet, so the lazy getter and RefreshCacheAsync never
        /// load it at the same time.
        /// </summary>
        private readonly object _dataLock = new object();

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Calls the injected factory on first access and keeps the result. It returns null while
        /// no factory has been injected. The other lazy properties below follow the same pattern.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = this.GetServiceHelper();
                }

                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }

        protected ITrsApplication TrsApplication
        {
            get
            {
                if (this._trsApplication == null && this.GetTrsApplication != null)
                    _trsApplication = this.GetTrsApplication();
                return _trsApplication;
            }
        }

        [Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }

        protected IDBEctdTemplateRepository DBEctdTemplateRepository
        {
            get
            {
                if (this._dbEctdTemplateRepository == null && this.GetDBEctdTemplateRepository != null)
                {
                    this._dbEctdTemplateRepository = this.GetDBEctdTemplateRepository();
                }

                return _dbEctdTemplateRepository;
            }
        }

        [Dependency]
        public Func<IConfig> InitConfig { get; set; }
        protected IConfig ConfigService
        {
            get
            {
                if (this._config == null && this.InitConfig != null)
                {
                    this._config = this.InitConfig();
                }
                return _config;
            }
        }

        [Dependency]
        public Func<IObjectGenerator> GetObjectGenerator { get; set; }

        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (this._objectGenerator == null && this.GetObjectGenerator != null)
                {
                    this._objectGenerator = this.GetObjectGenerator();
                }

                return _objectGenerator;
            }
        }

        /// <summary>
        /// Whether the template DataSet is also persisted as XML under the user's application-data
        /// folder, and whether the schema timestamp is maintained.
        /// </summary>
        public bool CachingEctdTemplate
        {
            get
            {
                if (!_cachingEctdTemplate.HasValue)
                {
                    // Defaults to true. A missing key keeps caching on, and so does a value
                    // Convert.ToBoolean rejects: "False" turns it off, while "no" throws, is
                    // logged and leaves it true.
                    _cachingEctdTemplate = true;
                    var configValue = ConfigurationManager.AppSettings["CachingEctdTemplate"];
                    if (configValue != null)
                    {
                        try
                        {
                            _cachingEctdTemplate = Convert.ToBoolean(configValue);
                        }
                        catch
                        {
                            if (Log.IsDebugEnabled)
                                Log.Debug("Invalid CachingEctdTemplate config value: " + configValue);
                        }
                    }
                }
                return _cachingEctdTemplate.Value;
            }
        }

        /// <summary>
        /// Lazily loads the DataSet under _dataLock on first read. The setter assigns the field
        /// directly and does not take the lock.
        /// </summary>
        protected DataSet TemplateDataSet
        {
            get
            {
                lock (_dataLock)
                {
                    if (_dataSet == null)
                    {
                        InitializeTemplateData();
                    }
                    return _dataSet;
                }
            }
            set
            {
                _dataSet = value;
            }
        }

        /// <summary>
        /// Service name with file-name-invalid characters removed. It names the disk cache file and
        /// lets RefreshCacheAsync tell whether the login service has changed.
        /// </summary>
        protected string CachedService { get; set; }

        /// <summary>
        /// Unity runs this after the constructor and property injection, so the factory properties
        /// are already set when ServiceHelper is read.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            var cachedSvc = String.Concat(ServiceHelper.LoginService.Service.Split("\\/:*?\"<>|".ToCharArray()));
            CachedService = cachedSvc;

            // Must exist before InitializeTemplateData, because an empty table makes it call
            // UpdateEctdTemplateSchemaTimeStamp, which clears this dictionary.
            _templates = new ConcurrentDictionary<long, IEctdTemplate>();

            InitializeTemplateData();
        }

        [InjectionConstructor]
        public TemplateManager()
        {
        }

        /// <summary>
        /// Fire-and-forget: the work runs on the thread pool and the caller does not wait for it or
        /// see its exceptions.
        /// </summary>
        public void RefreshCacheAsync()
        {
            Task.Run(() =>
            {
                var cachedSvc = String.Concat(ServiceHelper.LoginService.Service.Split("\\/:*?\"<>|".ToCharArray()));
                lock (_dataLock)
                {
                    // Rebuilds only when the current login service differs from the one the data
                    // was loaded for; otherwise the existing data is kept.
                    if (cachedSvc.Equals(CachedService, StringComparison.OrdinalIgnoreCase))
                        return;

                    // Clearing before and after the reload means that no object resolved from the
                    // old DataSet stays cached once the new DataSet is in place.
                    _templates.Clear();

                    _dataSet?.Dispose();
                    _dataSet = null;
                    TemplateDataSet = null;

                    InitializeTemplateData();
                    _templates.Clear();
                }
            }).ConfigureAwait(false);
        }

        public IEnumerable<IEctdTemplate> GetAllEctdTemplates()
        {
            return ObjectGenerator.GetAllEctdTemplates();
        }

        /// <summary>
        /// The generic argument is not used in the lookup. A miss is resolved by primary key, and
        /// GetOrAdd makes concurrent callers end up with the same cached instance. Unknown IDs
        /// return null and are not cached.
        /// </summary>
        public IEctdTemplate GetEctdTemplateById<T>(long id) where T : class, IEctdTemplate, new()
        {
            IEctdTemplate cached;
            if (_templates.TryGetValue(id, out cached))
                return cached;
            var resolved = ResolveTemplatebyKey(id);
            if (resolved != null)
                resolved = _templates.GetOrAdd(id, resolved);
            return resolved;
        }

        public IEctdTemplate GetEctdTemplateByName<T>(string templateName)
          where T : class, IEctdTemplate, new()
        {
            // Get from existing ones
            var result = _templates.Values.FirstOrDefault(t =>
              t.Name.EqualsIgnoreCase(templateName));
            if (result != null)
                return result;
            // On a cache miss, only the first row with that name in the DataSet is used.
            result = ResolveTemplatebyName(templateName);
            if (result != null)
            {
                // TryAdd leaves an entry that another thread added first, but this call still
                // returns its own newly resolved object.
                _templates.TryAdd(result.ID, result);
                return result;
            }

            if (Log.IsDebugEnabled)
                Log.Debug("Template Not Found with name: " + templateName);

            return null;
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplates<T>(string templateType, string version)
          where T : class, IEctdTemplate, new()
        {
            // Lists the IDs of matching templates that are already cached, so the row query skips
            // them and no row is resolved twice. With cached IDs 5 and 7 the filter becomes
            // "TemplateKey not in (5,7) and Type = 'EU' and Version = '3.0'".
            var templateIds =
              string.Join(",",
                _templates.Values.Where(t =>
                  t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version)).Select(t => t.ID));
            var filter = $"Type = '{EscapeFilterValue(templateType)}' and Version = '{EscapeFilterValue(version)}'";
            if (!string.IsNullOrEmpty(templateIds))
                filter = $"TemplateKey not in ({templateIds}) and " + filter;

            // Tables[0] is the filtered template table. TemplateDataSet loads it first if needed.
            var drows = TemplateDataSet?.Tables[0].Select(filter);
            if (drows != null)
            {
                foreach (var drow in drows)
                {
                    var t = ObjectGenerator.ResolveEctdTemplate(drow);
                    // Apply cache
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            // The result is read from the cache, so it includes both the earlier entries and the
            // ones just added.
            return _templates.Values.Where(t =>
              t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version));
        }

        /// <summary>
        /// Query a list of templates by Category
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="category"></param>
        /// <returns></returns>
        public IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory<T>(string category)
        where T : class, IEctdTemplate, new()
        {
            // Same cache-then-rows pattern as GetEctdTemplates, filtered only by Category.
            var templateIds =
                string.Join(",",
                    _templates.Values.Where(t =>
                        t.Category.EqualsIgnoreCase(category)).Select(t => t.ID));
            var filter = $"Category = '{EscapeFilterValue(category)}'";
            if (!string.IsNullOrEmpty(templateIds))
                filter = $"TemplateKey not in ({templateIds}) and " + filter;

            var drows = TemplateDataSet?.Tables[0].Select(filter);
            if (drows != null)
            {
                foreach (var drow in drows)
                {
                    var t = ObjectGenerator.ResolveEctdTemplate(drow);
                    // Apply cache
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            return _templates.Values.Where(t =>
                t.Category.EqualsIgnoreCase(category));
        }

        /// <summary>
        /// Query a list of templates by Category, Type and Version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="category"></param>
        /// <param name="type"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory<T>(string category, string type, string version)
        where T : class, IEctdTemplate, new()
        {
            // Same pattern again, with all three columns required to match.
            var templateIds =
                string.Join(",",
                    _templates.Values.Where(t =>
                        t.Category.EqualsIgnoreCase(category) && t.Type.EqualsIgnoreCase(type) &&
                        t.Version.EqualsIgnoreCase(version)).Select(t => t.ID));
            var filter = $"Category = '{EscapeFilterValue(category)}' and Type = '{EscapeFilterValue(type)}' and Version = '{EscapeFilterValue(version)}'";
            if (!string.IsNullOrEmpty(templateIds))
                filter = $"TemplateKey not in ({templateIds}) and " + filter;

            var drows = TemplateDataSet?.Tables[0].Select(filter);
            if (drows != null)
            {
                foreach (var drow in drows)
                {
                    var t = ObjectGenerator.ResolveEctdTemplate(drow);
                    // Apply cache
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            return _templates.Values.Where(t =>
                t.Category.EqualsIgnoreCase(category) && t.Type.EqualsIgnoreCase(type) &&
                t.Version.EqualsIgnoreCase(version));
        }
        
        public IEctdTemplate GetEctdTemplate<T>(string category, string templateName, string type, string version)
          where T : class, IEctdTemplate, new()
        {
            // The newlines and tabs inside this verbatim string are only whitespace inside the
            // filter expression.
            var filter = $@"Category = '{EscapeFilterValue(category)}' and TemplateName = '{EscapeFilterValue(templateName)}' 
								and Type = '{EscapeFilterValue(type)}' and Version = '{EscapeFilterValue(version)}'";
            var drows = TemplateDataSet?.Tables[0].Select(filter);
            if (drows != null && drows.Length > 0)
            {
                // If several rows match, only the first row's key is used. The template is
                // resolved by key through the cache, so repeated calls return the cached object.
                var templateKey = Convert.ToInt64(drows[0]["TemplateKey"]);
                return _templates.GetOrAdd(templateKey, ResolveTemplatebyKey);
            }
            if (Log.IsDebugEnabled)
                Log.Debug(
                    $"Template Not Found with category:{category}; Name:{templateName}; Type:{type}; Version:{version}");

            return null;
        }
        
        /// <summary>
        /// Query the node extension template by specified version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="version">The version number. The default is '1.0'.</param>
        /// <returns></returns>
        public IEctdTemplate GetNodeExtensionTemplate<T>(string version = "1.0")
          where T : class, IEctdTemplate, new()
        {
            // Node extension rows are recognised by the literal Type value. Only the version comes
            // from the caller.
            var filter = $@"Type = 'NODE EXTENSION' and Version = '{EscapeFilterValue(version)}'";
            var drows = TemplateDataSet?.Tables[0].Select(filter);
            if (drows != null && drows.Length > 0)
            {
                var templateKey = Convert.ToInt64(drows[0]["TemplateKey"]);
                return _templates.GetOrAdd(templateKey, ResolveTemplatebyKey);
            }
            if (Log.IsDebugEnabled)
                Log.Debug(
                    $"Node extension Template Not Found with Type:NODE EXTENSION; Version:{version}");

            return null;
        }

        /// <summary>
        /// Looks for the template of the same Type and Version whose TemplateHolderNodeIDs contains
        /// this template's ParentTemplateNodeID. A template with no parent node ID returns null
        /// without querying.
        /// </summary>
        public IEctdTemplate GetParent<T>(T ectdTemplate) where T : class, IEctdTemplate, new()
        {
            if (String.IsNullOrEmpty(ectdTemplate.ParentTemplateNodeID))
                return null;
            // Loads and caches every template of this Type and Version as a side effect.
            var templates = GetEctdTemplates<T>(ectdTemplate.Type, ectdTemplate.Version);
            var parent =
              templates.FirstOrDefault(
                t => t.TemplateHolderNodeIDs
                  .Contains(ectdTemplate.ParentTemplateNodeID));
            return parent;
        }

        /// <summary>
        /// The reverse of GetParent: returns templates whose ParentTemplateNodeID is one of this
        /// template's holder node IDs. The result is evaluated lazily.
        /// </summary>
        public IEnumerable<IEctdTemplate> GetChildren<T>(T ectdTemplate) where T : class, IEctdTemplate, new()
        {
            var templates = GetEctdTemplates<T>(ectdTemplate.Type, ectdTemplate.Version);
            var children =
              templates.Where(t =>
                !string.IsNullOrEmpty(t.ParentTemplateNodeID) &&
                ectdTemplate.TemplateHolderNodeIDs.Contains(t.ParentTemplateNodeID));

            return children;
        }

        public IEctdTemplate GetEctdTemplate<T>(string category, string templateName, IEctdTemplate parentTemplate)
          where T : class, IEctdTemplate, new()
        {
            // Logged before it is thrown so the failure shows up in the log even if the caller
            // swallows it.
            if (parentTemplate == null)
            {
                var aex = new ArgumentNullException(nameof(parentTemplate));
                Log.Error("GetEctdTemplate throws exception", aex);
                throw aex;
            }

            // Child templates are looked up in the parent's Type and Version.
            return GetEctdTemplate<T>(category, templateName, parentTemplate.Type, parentTemplate.Version);
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplates<T>(string templateType, string version,
          string parentTemplateNodeId) where T : class, IEctdTemplate, new()
        {
            // Null becomes "" to match the filter's isnull(ParentTemplateNodeID, ''), which treats
            // a null column the same as an empty one. The in-memory comparison below is ordinal
            // and case-sensitive.
            if (parentTemplateNodeId == null)
                parentTemplateNodeId = "";

            var templateIds =
              string.Join(",",
                _templates.Values.Where(t =>
                    t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version) &&
                    string.Equals(t.ParentTemplateNodeID, parentTemplateNodeId))
                  .Select(t => t.ID));
            var filter = $@"Type = '{EscapeFilterValue(templateType)}' and Version = '{EscapeFilterValue(version)}' 
									and isnull(ParentTemplateNodeID, '') = '{EscapeFilterValue(parentTemplateNodeId)}'";
            if (!string.IsNullOrEmpty(templateIds))
                filter = $"TemplateKey not in ({templateIds}) and " + filter;

            var drows = TemplateDataSet?.Tables[0].Select(filter);
            if (drows != null)
            {
                foreach (var drow in drows)
                {
                    var t = ObjectGenerator.ResolveEctdTemplate(drow);
                    // Apply cache
                    if (t != null)
                    {
                        _templates.TryAdd(t.ID, t);
                    }
                }
            }

            return _templates.Values.Where(t =>
              t.Type.EqualsIgnoreCase(templateType) && t.Version.EqualsIgnoreCase(version) &&
              string.Equals(t.ParentTemplateNodeID, parentTemplateNodeId));
        }

        /// <summary>
        /// Every template from ObjectGenerator whose ParentTemplateNodeID is null or empty.
        /// </summary>
        public IEnumerable<ITemplate> RootTemplates
        {
            get
            {
                if (_rootTemplates == null)
                    InitializeTemplates();
                return _rootTemplates;
            }
        }

        /// <summary>
        /// Templates flagged IsNodeExtension; a template may also appear in RootTemplates.
        /// </summary>
        public IEnumerable<ITemplate> NodeExtensionTemplates
        {
            get
            {
                if (_nodeExtensionTemplates == null)
                    InitializeTemplates();
                return _nodeExtensionTemplates;
            }
        }

        public ITemplate NodeExtensionTemplate
        {
            get
            {
                // Picks the lowest Version in ascending order, or null if there are none.
                return this.NodeExtensionTemplates.OrderBy(x => x.Version).FirstOrDefault();
            }
        }

        /// <summary>
        /// For folders of type NodeExtension, returns the first root node of the node extension
        /// template. Any other folder is resolved through the root template that matches its
        /// schema. A null folder, or no matching template, yields null.
        /// </summary>
        public ITemplateNode GetTemplateNode(IFolderNode folderNode)
        {
            if (folderNode == null)
                return null;

            //Try NodeExtension template first.
            if (folderNode.Type == VELTATIA.TRS.Common.Data.Interface.Enums.FolderType.NodeExtension)
            {
                var nodeExtensionTemplate = NodeExtensionTemplate;
                return nodeExtensionTemplate?.RootNodes[0];
            }

            var rootTemplate = GetRootTemplate(folderNode.SchemaInfo);

            return rootTemplate?.GetNode(folderNode);
        }

        /// <summary>
        /// Returns the first matching root template whose category is not METADATA or REFERENCE, in
        /// RootTemplates order, or null.
        /// </summary>
        public ITemplate GetRootTemplate(ISchemaInfo schemaInfo)
        {
            var rootTemplates = SelectRootTemplates(schemaInfo, null);
            foreach (var rootTemplate in rootTemplates)
            {
                if (!StringHelper.EqualsAny(new[] { rootTemplate.Category }, new[] { "METADATA", "REFERENCE" }, true, true, true))
                {
                    return rootTemplate;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the RootTemplates order. A null or empty category skips the category check, so
        /// every template of the schema's Type and Version is returned.
        /// </summary>
        public ITemplate[] SelectRootTemplates(ISchemaInfo schemaInfo, string category)
        {
            var rootTemplateList = new List<ITemplate>();
            foreach (var rootTemplate in RootTemplates)
            {
                if (!StringHelper.Equals(rootTemplate.Type, schemaInfo.Type, true, true, true))
                    continue;
                if (!StringHelper.Equals(rootTemplate.Version, schemaInfo.Version, true, true, true))
                    continue;
                if (!StringHelper.IsNullOrEmpty(category, true))
                {
                    if (!StringHelper.Equals(rootTemplate.Category, category, true, true, true))
                        continue;
                }
                rootTemplateList.Add(rootTemplate);
            }

            return rootTemplateList.ToArray();
        }

        /// <summary>
        /// Does nothing unless caching is enabled. The new value is the database's current time as
        /// four-digit year, then month, day, hour, minute and second with no separators, so it also
        /// changes the cache file name.
        /// </summary>
        public void UpdateEctdTemplateSchemaTimeStamp()
        {
            if (!CachingEctdTemplate)
                return;
            //Directly update the time stamp string in the database
            var configValue = GetTemplateSchemaVersionConfig();
            // An existing record (ID above zero) is updated in place; otherwise a new config
            // object from the factory is filled in and saved.
            if (configValue != null && configValue.ID > 0)
            {
                configValue.StringValue = this.DBEctdTemplateRepository.GetCurrentDateTime().ToString("yyyyMMddHHmmss");
                configValue.UpdateDb();
            }
            else
            {
                configValue = this.InitConfig();
                configValue.Name = "EctdTemplate";
                configValue.ValueName = "Schema Version";
                configValue.StringValue = this.DBEctdTemplateRepository.GetCurrentDateTime().ToString("yyyyMMddHHmmss");
                configValue.Save();
            }

            // Drops both layers, so the next TemplateDataSet access reloads. Because the file name
            // now contains the new stamp, that reload reads the database instead of the old XML
            // file.
            _dataSet = null;
            _templates.Clear();
        }

        /// <summary>
        /// "NoCache" refers to the template-object cache: a new object is resolved on every call
        /// and never stored, but the row still comes from the loaded DataSet. The call is timed
        /// through LogTimerFactory.
        /// </summary>
        public IEctdTemplate GetEctdTemplateByIdNoCache<T>(long id) where T : class, IEctdTemplate, new()
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetEctdTemplateByIdNoCache)} - TemplateId[{id}]"))
            {
                // Rows.Find depends on the TemplateKey primary key set in InitializeTemplateData.
                var drow = TemplateDataSet?.Tables[0].Rows.Find(id);
                if (drow != null)
                {
                    return ObjectGenerator.ResolveEctdTemplate(drow);
                }

                if (Log.IsDebugEnabled)
                    Log.Debug($"Template Not Found with Id: {id}");
                return null;
            }
        }

        public void AddCacheTemplate(IEctdTemplate ectdTemplate)
        {
            // An existing entry with the same ID is kept, and the passed template is then ignored.
            _templates.TryAdd(ectdTemplate.ID, ectdTemplate);
        }

        public List<IEctdTemplate> GetCacheTemplate()
        {
            // A copy of the current values, so the caller can change the list without affecting
            // the cache.
            return _templates.Values.ToList();
        }

        public DataSet GetDataSetTemplate()
        {
            // Returns the field as it is, without loading, so the result may be null.
            return _dataSet;
        }

        public DataSet GetAllDBTemplates()
        {
            // Unfiltered database rows; unlike TemplateDataSet, these are not limited by the
            // configured DTD versions.
            return DBEctdTemplateRepository.RetrieveAll();
        }

        #region Protected Members

        /// <summary>
        /// Builds both lists before assigning them. Each is published only once it is complete.
        /// </summary>
        private void InitializeTemplates()
        {
            var rootTemplates = new List<ITemplate>();
            var nodeExtensionTemplates = new List<ITemplate>();
            var allTemplates = GetAllEctdTemplates();
            foreach (var template in allTemplates)
            {
                if (StringHelper.IsNullOrEmpty(template.ParentTemplateNodeID, true))
                    rootTemplates.Add(template);

                if (template.IsNodeExtension)
                    nodeExtensionTemplates.Add(template);
            }
            this._rootTemplates = rootTemplates;
            this._nodeExtensionTemplates = nodeExtensionTemplates;
        }

        //If the ectd template is set to be cached, build the related data set. The data set is to be used by the later calls to improve the performance.
        protected void InitializeTemplateData()
        {
            // The schema timestamp defaults to "0", so with no config value the file is
            // ectdTemplate\<service>(0).xml under the company folder.
            if (CachingEctdTemplate)
            {
                //Get the current db template version, default value is 0
                string schemaVersion = "0";
                var configValue = GetTemplateSchemaVersionConfig();
                if (configValue != null && !string.IsNullOrEmpty(configValue.StringValue))
                {
                    schemaVersion = configValue.StringValue;
                }

                var cachedSvc = String.Concat(ServiceHelper.LoginService.Service.Split("\\/:*?\"<>|".ToCharArray()));
                CachedService = cachedSvc;

                //Try to read the cached file firstly. If fails, need to read from the database and update the cache file.
                var cp = GetType().Assembly.GetCustomAttribute<AssemblyCompanyAttribute>();
                // AssemblyCompanyAttribute supplies the folder name. Its Company value is replaced
                // only when it is null.
                var company = cp.Company ?? "VELTATIA.technology";
                var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                  + Path.DirectorySeparatorChar + company + Path.DirectorySeparatorChar + "ectdTemplate"
                  + Path.DirectorySeparatorChar + cachedSvc + "(" + schemaVersion + ").xml";
                bool isFileExist = File.Exists(appDataFolder);

                //if running in web mode the exists function will throw an exception
                if (!appDataFolder.StartsWith("http"))
                {
                    //assertion will answer that all callers have access rights to read configured file
                    var p1 = new FileIOPermission(
                      FileIOPermissionAccess.Read,
                      appDataFolder);
                    p1.Assert();
                }

                // The disk copy is read as is. It was written with its schema, so column types and
                // the table structure come back without a database call.
                if (isFileExist)
                {
                    _dataSet = new DataSet();
                    _dataSet.ReadXml(appDataFolder);
                }
                else
                {
                    // Only rows for the configured regions and versions are kept, and those rows
                    // are written to disk.
                    var newTemplates = DBEctdTemplateRepository.RetrieveAll();
                    _dataSet = GetAvailableTemplates(newTemplates);
                    //Save to local
                    try
                    {
                        //Need to create the folder if not exists. Otherwise an exception is raised.
                        Directory.CreateDirectory(Path.GetDirectoryName(appDataFolder));
                        _dataSet.WriteXml(appDataFolder, XmlWriteMode.WriteSchema);
                    }
                    catch (Exception ex)
                    {
                        // A failed write is only logged; the DataSet just loaded from the database
                        // is still used.
                        Log.Error("Cannot cache template file to disk", ex);
                    }
                }
            }
            else
            {
                var newTemplates = DBEctdTemplateRepository.RetrieveAll();

                _dataSet = this.GetAvailableTemplates(newTemplates);
            }

            // The primary key on TemplateKey enables Rows.Find. It is set here because the XML
            // round trip and the Clone do not guarantee it.
            if (_dataSet.Tables.Count > 0)
            {
                _dataSet.Tables[0].PrimaryKey = new[] { _dataSet.Tables[0].Columns["TemplateKey"] };
            }
            else
            {
                // An empty DataSet stamps a new schema version and loads again. When caching is
                // on, the new stamp changes the file name, so the retry reads the database instead
                // of the same file.
                UpdateEctdTemplateSchemaTimeStamp();
                InitializeTemplateData();
            }
        }

        protected IConfig GetTemplateSchemaVersionConfig()
        {
            // Reads the same name and value-name pair that UpdateEctdTemplateSchemaTimeStamp
            // writes.
            return ConfigService.GetConfig("EctdTemplate", "Schema Version");
        }

        private DataSet GetAvailableTemplates(DataSet dsAllTemplates)
        {
            // Clone copies the table structure without rows, so only rows passing the filter are
            // imported into it.
            var dsAvailableTemplates = dsAllTemplates.Clone();
            // Each configured region, ICH and ELNEREN entry adds one "or" clause. For example, region
            // EU at version 3.0 gives "(Type = 'EU' and Version = '3.0')". Templates of type ICH
            // and ICH-EAEU are kept at any version. Category ICH must match the configured
            // version. NODE EXTENSION templates are always kept.
            string filter = string.Join(" or ",
              TrsApplication.RegionDtdInfos.Select(t => $"(Type = '{t.RegionName}' and Version = '{t.RegionDTDVersion}')")
                .Concat(TrsApplication.IchDtdInfos.Select(t =>
                  $"(Type = 'ICH' or Type = 'ICH-EAEU' or (Category = 'ICH' and Version = '{t.IchDTDVersion}'))")).Concat(
                  TrsApplication.ElnerenDtdInfos.Select(t => $"(Type = 'ELNEREN' and Version = '{t.ElnerenDTDVersion}')"))
                .Concat(new[] { $"(Type = 'NODE EXTENSION')" }));

            DataTable oTable = dsAllTemplates.Tables[0];
            // Makes DataTable.Select compare the filter values case-insensitively, so "eu" and
            // "EU" both match.
            oTable.CaseSensitive = false;
            var drows = oTable.Select(filter);
            foreach (var dr in drows)
            {
                dsAvailableTemplates.Tables[0].ImportRow(dr);
            }

            // Marks the imported rows as unchanged, so the DataSet holds no pending changes.
            dsAvailableTemplates.AcceptChanges();

            return dsAvailableTemplates;
        }

        private IEctdTemplate ResolveTemplatebyKey(long id)
        {
            // Reads TemplateDataSet directly without a null check. It is also used as the GetOrAdd
            // value factory.
            var drow = TemplateDataSet.Tables[0].Rows.Find(id);
            if (drow != null)
            {
                return ObjectGenerator.ResolveEctdTemplate(drow);
            }

            return null;
        }

        private IEctdTemplate ResolveTemplatebyName(string templateName)
        {
            // Uses the first match only; the name is escaped before it is placed in the filter.
            var drows = TemplateDataSet.Tables[0].Select($"TemplateName = '{EscapeFilterValue(templateName)}'");
            if (drows != null && drows.Length > 0)
            {
                return ObjectGenerator.ResolveEctdTemplate(drows[0]);
            }

            return null;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so the value stays inside its quoted filter literal: "Module
            // 2's" becomes "Module 2''s". A null value stays null and appears in the interpolated
            // filter as an empty string.
            return value?.Replace("'", "''");
        }
        #endregion
    }
}
