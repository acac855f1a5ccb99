/*
 * Turns database rows that describe leaves and eCTD templates into objects supplied by plugin
 * packages, which it finds through the application object. A row's Category picks the route:
 * elneren and ich rows are matched by Version alone, nodegroup rows go through the node-extension
 * resolver, and template rows of any other category are treated as a region matched by Type and
 * Version. The template methods first look in the template manager's cache by TemplateKey.
 * Templates not found there are built from a package, filled from the row and, except in the
 * single-row resolver, added to the cache so later calls reuse them. The remaining members read
 * DTD version lists, validation profiles, configuration and resources from the same region or ICH
 * packages. Dependencies arrive as factory delegates injected by Unity, and the application object
 * is fetched once and kept.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class ClientObjectGenerator : VELTATIA.TRS.Common.Core.Interface.IObjectGenerator
    {
        /// <summary>
        /// Holds the application object once TrsApplication has fetched it, so the factory is not
        /// called again after a non-null result.
        /// </summary>
        private VELTATIA.TRS.Common.Package.Interface.ITrsApplication _trsApplication;

        /// <summary>
        /// A factory rather than an instance, so GetLeafInfo asks for a repository on each call
        /// instead of holding one.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> GetTrsApplication { get; set; }
        protected VELTATIA.TRS.Common.Package.Interface.ITrsApplication TrsApplication
        {
            get
            {
                // If no factory was injected this returns null. If the factory returns null, it is
                // called again on the next read.
                if (_trsApplication == null && GetTrsApplication != null)
                    _trsApplication = GetTrsApplication();
                return _trsApplication;
            }
        }

        /// <summary>
        /// Invoked on every use, so methods that read the cache and then add to it make separate
        /// calls to the factory.
        /// </summary>
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.ITemplateManager> GetTemplateManager { get; set; }
        /// <summary>
        /// In this class it is used only for node groups whose type is "node extension", where no
        /// package lookup is made.
        /// </summary>
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.EctdTemplate> CreateEctdTemplateInstance { get; set; }

        ILog _log = log4net.LogManager.GetLogger(typeof(ClientObjectGenerator));
        /// <summary>
        /// Builds a leaf object from the first row the repository returns for the id. Only the
        /// categories elneren, ich and regional are handled, case-insensitively. The result is null
        /// when there are no rows, the category is not one of these, no matching package exists, or
        /// an exception is thrown before the object is created. An exception inside Data2Object is
        /// logged and the object created before it is still returned.
        /// </summary>
        public virtual VELTATIA.TRS.Common.Core.Interface.ILeafObject GetLeafInfo(long leafId)
        {
            VELTATIA.TRS.Common.Core.Interface.ILeafObject leafObject = null;
            try
            {
                var data = GetDBLeafNodeRepository().GetLeafInfo(leafId);
                if (data != null && data.Rows.Count > 0)
                {
                    // Only the first row is used; any further rows for the same leaf are ignored.
                    switch (data.Rows[0]["Category"].ToString().ToLower())
                    {
                        case "elneren":
                            var elnerenVersion = data.Rows[0]["Version"].ToString().ToLower();
                            var elnerenMefPackage = FindElnerenMefPackage(elnerenVersion);
                            leafObject = elnerenMefPackage?.LeafObject.CreateLeafObject();
                            break;
                        case "ich":
                            var version = data.Rows[0]["Version"].ToString().ToLower();
                            var ichMefPackage = FindIchMefPackage(version);
                            leafObject = ichMefPackage?.LeafObject.CreateLeafObject();
                            break;
                        case "regional":
                            // The local named region holds the Version column and is passed as the
                            // version; Type is passed as the region name.
                            var region = data.Rows[0]["Version"].ToString().ToLower();
                            var type = data.Rows[0]["Type"].ToString().ToLower();
                            var regionMefPackage = FindRegionMefPackage(type, region);
                            leafObject = regionMefPackage?.LeafObject.CreateLeafObject();
                            break;
                    }
                    // Skips filling when no package produced an object, so Data2Object is never
                    // called on null.
                    if (leafObject == null)
                        return leafObject;
                    leafObject.Data2Object(data.Rows[0]);
                }
            }
            catch (Exception e)
            {
                // Failures are logged with the leaf id and not rethrown, so callers see only a
                // null or partly filled result.
                _log.Error("GetLeafInfo: leafId: " + leafId, e);
            }
            return leafObject;
        }

        /// <summary>
        /// Returns one template for each row of the first table that resolves, in row order.
        /// Templates already in the cache are returned as they are. New ones get DataModel from the
        /// row and are cached. Each row has its own try block, so a row that fails to parse or
        /// resolve is logged and skipped and the rest are still processed.
        /// </summary>
        public virtual IEnumerable<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> GetAllEctdTemplates()
        {
            IList<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> ectdTemplates = new List<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate>();
            // The cache is read once before the loop and then searched by ID for each row.
            List<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> cacheEctdTemplates = this.GetTemplateManager().GetCacheTemplate();
            DataSet ds = this.GetTemplateManager().GetDataSetTemplate();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                try
                {
                    // Convert.ToInt64 throws on a DBNull or non-numeric key; the per-row catch
                    // turns that into a skipped row.
                    var templateKey = Convert.ToInt64(row["TemplateKey"]);
                    var category = row["Category"].ToString().ToLower();
                    var ectdTemplate = cacheEctdTemplates.FirstOrDefault(x => x.ID == templateKey);
                    if (ectdTemplate != null)
                    {
                        ectdTemplates.Add(ectdTemplate);
                        // A cache hit is neither refilled from the row nor added to the cache
                        // again.
                        continue;
                    }

                    switch (category)
                    {
                        case "elneren":
                            var elnerenVersion = row["Version"].ToString().ToLower();
                            // ELNEREN and ICH packages are chosen by version alone, so no type is
                            // passed.
                            ectdTemplate = ResolveEctdTemplate(category, string.Empty, elnerenVersion);
                            break;
                        case "ich":
                            var version = row["Version"].ToString().ToLower();
                            ectdTemplate = ResolveEctdTemplate(category, string.Empty, version);
                            break;
                        case "nodegroup":
                            var nodeVersion = row["Version"].ToString().ToLower();
                            var nodeGroupType = row["Type"].ToString().ToLower();
                            // Calls the node-extension resolver directly, which gives the same
                            // result as ResolveEctdTemplate("nodegroup", type, version).
                            ectdTemplate = ResolveEctdTemplateByNodeExtension(nodeGroupType, nodeVersion);
                            break;
                        // Any category other than elneren, ich or nodegroup is treated as a region:
                        // Type gives the region name and Version the version.
                        default:
                            var region = row["Version"].ToString().ToLower();
                            var type = row["Type"].ToString().ToLower();
                            ectdTemplate = ResolveEctdTemplate(category, type, region);
                            break;
                    }
                    if (ectdTemplate != null)
                    {
                        // The object returned by Data2Object, not the template itself, becomes the
                        // DataModel.
                        ectdTemplate.DataModel = ectdTemplate.Data2Object(row);
                        ectdTemplates.Add(ectdTemplate);
                        // Caching here lets later calls find this TemplateKey before the switch
                        // and skip package creation.
                        this.GetTemplateManager().AddCacheTemplate(ectdTemplate);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
            return ectdTemplates;
        }
        /// <summary>
        /// Creates a new template from the package for the category, compared case-insensitively.
        /// The type is ignored for elneren and ich. For any unlisted category the category itself
        /// is not used: type is the region name and version the version. The result is null when no
        /// package matches.
        /// </summary>
        public virtual VELTATIA.TRS.Common.Core.Interface.IEctdTemplate ResolveEctdTemplate(string category, string type, string version)
        {
            switch (category.ToLower())
            {
                case "elneren":
                    var elnerenMefPackage = FindElnerenMefPackage(version);
                    return elnerenMefPackage?.EctdTemplate.CreateNewEctdTemplate();
                case "ich":
                    var ichMefPackage = FindIchMefPackage(version);
                    return ichMefPackage?.EctdTemplate.CreateNewEctdTemplate();
                case "nodegroup":
                    return ResolveEctdTemplateByNodeExtension(type, version);
                default:
                    var regionMefPackage = FindRegionMefPackage(type, version);
                    return regionMefPackage?.EctdTemplate.CreateNewEctdTemplate();
            }
        }

        /// <summary>
        /// All four branches follow the same steps. They pick this category's rows whose
        /// TemplateKey is not yet in the cached list, build and fill a template for each, and add
        /// it both to that list and through AddCacheTemplate. The method then returns every listed
        /// template whose own Category equals the argument, ignoring case. The result is a lazy
        /// filter over the list, so it is evaluated only when the caller enumerates it.
        /// </summary>
        public virtual IEnumerable<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> GetEctdTemplatesByCategory(string category)
        {
            List<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> ectdTemplates = this.GetTemplateManager().GetCacheTemplate();
            DataSet ds = this.GetTemplateManager().GetDataSetTemplate();

            switch (category.ToLower())
            {
                case "elneren":
                    {
                        IEnumerable<long> templateIds = ectdTemplates.Select(t => t.ID);
                        // templateIds is re-evaluated over the growing list for each row. With two
                        // rows sharing a TemplateKey, the first adds a template and the second is
                        // then filtered out. If ds is null the loop is skipped and only cached
                        // templates are returned.
                        var templateRows = ds?.Tables[0].Rows?.Cast<DataRow>().Where(r => r["Category"].ToString().EqualsIgnoreCase(category)).Where(r => !templateIds.Contains(Convert.ToInt64(r["TemplateKey"])));
                        if (templateRows != null)
                        {
                            foreach (var row in templateRows)
                            {
                                var version = row["Version"].ToString().ToLower();
                                var mefPackage = FindElnerenMefPackage(version);
                                var ectdTemplate = mefPackage?.EctdTemplate.CreateNewEctdTemplate();
                                if (ectdTemplate != null)
                                {
                                    ectdTemplate.Data2Object(row);
                                    ectdTemplates.Add(ectdTemplate);
                                    this.GetTemplateManager().AddCacheTemplate(ectdTemplate);
                                }
                            }
                        }
                        // Filters on the template's Category, so cached templates of this category
                        // are returned even if no row was processed in this call.
                        return ectdTemplates.Where(t => t.Category.EqualsIgnoreCase(category));
                    }
                case "ich":
                    {
                        IEnumerable<long> templateIds = ectdTemplates.Select(t => t.ID);
                        // Same lazy key filter as the elneren branch, so duplicate keys build only
                        // one template.
                        var templateRows = ds?.Tables[0].Rows?.Cast<DataRow>().Where(r => r["Category"].ToString().EqualsIgnoreCase(category)).Where(r => !templateIds.Contains(Convert.ToInt64(r["TemplateKey"])));
                        if (templateRows != null)
                        {
                            foreach (var row in templateRows)
                            {
                                var version = row["Version"].ToString().ToLower();
                                var mefPackage = FindIchMefPackage(version);
                                var ectdTemplate = mefPackage?.EctdTemplate.CreateNewEctdTemplate();
                                if (ectdTemplate != null)
                                {
                                    ectdTemplate.Data2Object(row);
                                    ectdTemplates.Add(ectdTemplate);
                                    this.GetTemplateManager().AddCacheTemplate(ectdTemplate);
                                }
                            }
                        }
                        return ectdTemplates.Where(t => t.Category.EqualsIgnoreCase(category));
                    }
                case "nodegroup":
                    {
                        IEnumerable<long> templateIds = ectdTemplates.Select(t => t.ID);
                        // Same lazy key filter. Node-group rows are then resolved by Type, not
                        // through a package lookup by version alone.
                        var templateRows = ds?.Tables[0].Rows?.Cast<DataRow>().Where(r => r["Category"].ToString().EqualsIgnoreCase(category)).Where(r => !templateIds.Contains(Convert.ToInt64(r["TemplateKey"])));
                        if (templateRows != null)
                        {
                            foreach (var row in templateRows)
                            {
                                var version = row["Version"].ToString().ToLower();
                                var nodeGroupType = row["Type"].ToString().ToLower();
                                var ectdTemplate = ResolveEctdTemplateByNodeExtension(nodeGroupType, version);
                                if (ectdTemplate != null)
                                {
                                    ectdTemplate.Data2Object(row);
                                    ectdTemplates.Add(ectdTemplate);
                                    this.GetTemplateManager().AddCacheTemplate(ectdTemplate);
                                }
                            }
                        }
                        return ectdTemplates.Where(t => t.Category.EqualsIgnoreCase(category));
                    }
                // Any other category is treated as a region: rows are matched by the given
                // category, and each row's Type and Version pick the package.
                default:
                    {
                        IEnumerable<long> templateIds = ectdTemplates.Select(t => t.ID);
                        var templateRows = ds?.Tables[0].Rows?.Cast<DataRow>().Where(r => r["Category"].ToString().EqualsIgnoreCase(category)).Where(r => !templateIds.Contains(Convert.ToInt64(r["TemplateKey"])));
                        if (templateRows != null)
                        {
                            foreach (var row in templateRows)
                            {
                                var version = row["Version"].ToString().ToLower();
                                var type = row["Type"].ToString().ToLower();
                                var mefPackage = FindRegionMefPackage(type, version);
                                var ectdTemplate = mefPackage?.EctdTemplate.CreateNewEctdTemplate();
                                if (ectdTemplate != null)
                                {
                                    ectdTemplate.Data2Object(row);
                                    ectdTemplates.Add(ectdTemplate);
                                    this.GetTemplateManager().AddCacheTemplate(ectdTemplate);
                                }
                            }
                        }
                        return ectdTemplates.Where(t => t.Category.EqualsIgnoreCase(category));
                    }
            }
        }
        /// <summary>
        /// Chooses a template source from the node group's type, compared in lower case. For
        /// example, "ICH-EAEU" becomes "ich-eaeu" and takes the ICH branch, which looks up the
        /// package by version alone. Null-conditional calls give null when the package, its
        /// template factory or the delegate is missing.
        /// </summary>
        private VELTATIA.TRS.Common.Core.Interface.IEctdTemplate ResolveEctdTemplateByNodeExtension(string type, string version)
        {
            if (type.ToLower() == "ich" || type.ToLower() == "ich-eaeu")
            {
                var ichMefPackage = FindIchMefPackage(version);
                return ichMefPackage?.EctdTemplate?.CreateNewEctdTemplate?.Invoke();
            }
            else if (type.ToLower() == "elneren")
            {
                var elnerenMefPackage = FindElnerenMefPackage(version);
                return elnerenMefPackage?.EctdTemplate?.CreateNewEctdTemplate?.Invoke();
            }
            else if(type.ToLower() == "node extension")
            {
                // Node extensions use the injected factory, so the version is not used here.
                return this.CreateEctdTemplateInstance.Invoke();
            }
            else
            {
                var mefPackage = this.FindRegionMefPackage(type, version);
                return mefPackage?.EctdTemplate?.CreateNewEctdTemplate?.Invoke();
            }
        }
        /// <summary>
        /// Takes the region name first and the version second. The as cast turns a package of
        /// another kind into null rather than an exception, and callers' null checks then give
        /// null.
        /// </summary>
        private VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage FindRegionMefPackage(string region, string version)
        {
            return TrsApplication.FindRegionMefPackage(region, version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
        }
        private VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage FindIchMefPackage(string version)
        {
            return TrsApplication.FindIchMefPackage(version) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
        }
        private VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage FindElnerenMefPackage(string version)
        {
            return TrsApplication.FindElnerenMefPackage(version) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
        }

        /// <summary>
        /// Resolves a single row the same way as the loop in GetAllEctdTemplates, but a newly built
        /// template is not added to the cache. The result is the cached template, a new filled
        /// template, or null when no package matches or any step throws (logged).
        /// </summary>
        public virtual VELTATIA.TRS.Common.Core.Interface.IEctdTemplate ResolveEctdTemplate(DataRow row)
        {
            try
            {

                List<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> ectdTemplates = this.GetTemplateManager().GetCacheTemplate();
                var category = row["Category"].ToString().ToLower();
                var templateKey = Convert.ToInt64(row["TemplateKey"]);
                var ectdTemplate = ectdTemplates.FirstOrDefault(x => x.ID == templateKey);
                if (ectdTemplate != null)
                {
                    return ectdTemplate;
                }
                switch (category)
                {
                    case "elneren":
                        var elnerenVersion = row["Version"].ToString().ToLower();
                        ectdTemplate = ResolveEctdTemplate(category, string.Empty, elnerenVersion);
                        break;
                    case "ich":
                        var version = row["Version"].ToString().ToLower();
                        ectdTemplate = ResolveEctdTemplate(category, string.Empty, version);
                        break;
                    case "nodegroup":
                        var nodeVersion = row["Version"].ToString().ToLower();
                        var nodeGroupType = row["Type"].ToString().ToLower();
                        ectdTemplate = ResolveEctdTemplateByNodeExtension(nodeGroupType, nodeVersion);
                        break;
                    default:
                        var region = row["Version"].ToString().ToLower();
                        var type = row["Type"].ToString().ToLower();
                        ectdTemplate = ResolveEctdTemplate(category, type, region);
                        break;
                }
                if (ectdTemplate != null)
                {
                    ectdTemplate.DataModel = ectdTemplate.Data2Object(row);
                }
                return ectdTemplate;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Matches region names ignoring case with invariant culture, so "eu" also matches "EU".
        /// Outdated DTDs are included, and the list keeps the order of RegionDtdInfos; no match
        /// gives an empty list.
        /// </summary>
        public virtual IList<string> GetDtdInfos(string region)
        {
            var regionDtds = this.TrsApplication.RegionDtdInfos.Where(r => string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
            return regionDtds.Select(x => x.RegionDTDVersion).ToList();
        }

        /// <summary>
        /// Same as GetDtdInfos, but entries marked as outdated are excluded.
        /// </summary>
        public virtual IList<string> GetDtdInfosValid(string region)
        {
            var regionDtds = this.TrsApplication.RegionDtdInfos.Where(r => string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0 && !r.IsOutdatedDTD);
            return regionDtds.Select(x => x.RegionDTDVersion).ToList();
        }

        public virtual IDictionary<string, IList<string>> GetRegionDtdInfos()
        {
            var regionDtds = this.TrsApplication.RegionDtdInfos;
            // Distinct compares case-sensitively, so names such as "EU" and "eu" become separate
            // keys. Because GetDtdInfos matches ignoring case, both keys then map to the same
            // combined version list.
            List<string> regions = regionDtds.Select(x => x.RegionName).Distinct().ToList();
            IDictionary<string, IList<string>> regionsDTDMap = new Dictionary<string, IList<string>>();
            foreach (var region in regions)
            {
                if (regionsDTDMap.ContainsKey(region))
                    continue;
                var dtds = GetDtdInfos(region);
                regionsDTDMap.Add(region, dtds);
            }
            return regionsDTDMap;
        }

        /// <summary>
        /// Returns a new profile from the region package's factory, or null when no package matches
        /// the region and version.
        /// </summary>
        public virtual IProfile ResolveValidationProfile(string region, string version)
        {
            var mefPackage = this.FindRegionMefPackage(region, version);
            return mefPackage?.Profile.CreateProfileInstance();
        }
        /// <summary>
        /// Requires a region package for the pair, because the lookup result is dereferenced
        /// without a null check.
        /// </summary>
        public virtual System.Configuration.Configuration GetConfiguration(string region, string version)
        {
            var mefPackage = this.FindRegionMefPackage(region, version);
            return mefPackage.Configuration;
        }

        /// <summary>
        /// Same requirement as GetConfiguration, but the package is looked up by ICH version alone.
        /// </summary>
        public virtual System.Configuration.Configuration GetIchConfiguration(string version)
        {
            var mefPackage = this.FindIchMefPackage(version);
            return mefPackage.Configuration;
        }

        /// <summary>
        /// Returns the resource table of the region package's plugin resource service; a package
        /// must exist for the pair.
        /// </summary>
        public virtual Hashtable GetResources(string region, string version)
        {
            var mefPackage = this.FindRegionMefPackage(region, version);
            return mefPackage.PluginResourceService.Resources;
        }

        /// <summary>
        /// Reads one app setting from the region package's configuration. The default is kept when
        /// the package, its configuration or the key is missing; exceptions are logged and also
        /// give the default.
        /// </summary>
        public virtual string GetSpecificConfiguration(string configurationKey, string region, string version, string defaultValue)
        {
            try
            {
                string configurationSetting = defaultValue;
                var regionPackage = this.FindRegionMefPackage(region, version);
                // Only a null value keeps the default, so a setting that is present always
                // replaces it.
                if ((regionPackage?.Configuration?.AppSettings.Settings[configurationKey]?.Value) != null)
                {
                    configurationSetting = regionPackage?.Configuration?.AppSettings.Settings[configurationKey]?.Value;
                }
                return configurationSetting;
            }
            catch (Exception ex)
            {
                _log.Info("Failed to get DisableICHMetadata configuration: ", ex);
                return defaultValue;
            }
        }
    }
}
