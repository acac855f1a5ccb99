/*
 * Creates leaf objects, eCTD templates, validation profiles, configurations and resources by
 * sending a category, type and version to a plugin package that the agent services look up. Leaf
 * and template rows come from the leaf-node repository and from the template manager's data set.
 * The row's "Category" column picks the package family: elneren, ich, nodegroup, or otherwise
 * regional. That package's factory creates an empty object, and Data2Object then fills it from the
 * same row. Template lookups read the template manager's cache first and add to it, and the agent
 * services are fetched once through an injected factory and then kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
    public class ServerObjectGenerator : IObjectGenerator
    {
        private ILog _log = log4net.LogManager.GetLogger(typeof(ClientObjectGenerator));

        /// <summary>
        /// Holds the agent services after the first read of AgentServices; every package lookup and
        /// DTD query goes through it.
        /// </summary>
        private IAgentServices _agentServices;

        /// <summary>
        /// Invoked on each GetLeafInfo call, so the repository is requested from the factory every
        /// time instead of being held.
        /// </summary>
        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [Dependency]
        public Func<IAgentServices> GetAgentServices { get; set; }
        /// <summary>
        /// Calls GetAgentServices only while the cached value is null and a factory was injected;
        /// without a factory it returns null, so each package lookup below depends on that factory
        /// being set.
        /// </summary>
        protected IAgentServices AgentServices
        {
            get
            {
                // If the factory itself returns null, nothing is cached and the factory is tried
                // again on the next read.
                if (_agentServices == null && GetAgentServices != null)
                {
                    _agentServices = GetAgentServices();
                }
                return _agentServices;
            }
        }
        /// <summary>
        /// Gets the template manager.
        /// </summary>
        /// <value>The template manager.</value>
        [Dependency]
        public Func<ITemplateManager> TemplateManager
        {
            // A factory, not a manager: each TemplateManager() call in this class invokes it
            // again.
            get;
            set;
        }
        /// <summary>
        /// Gets the create ectd template instance.
        /// </summary>
        /// <value>The create ectd template instance.</value>
        [Dependency]
        public Func<EctdTemplate> CreateEctdTemplateInstance { get; set; }
        /// <summary>
        /// Gets the leaf info.
        /// </summary>
        /// <param name="leafId">The leaf id.</param>
        /// <returns>the leaf.</returns>
        public virtual ILeafObject GetLeafInfo(long leafId)
        {
            // Stays null when no row is found, the category matches no case, no package exists for
            // the version, or an exception is thrown before creation; callers receive null in each
            // case.
            ILeafObject leafObj = null;

            try
            {
                var data = GetDBLeafNodeRepository().GetLeafInfo(leafId);
                // Only the first row is used; any further rows are ignored.
                if (data != null && data.Rows.Count > 0)
                {
                    // The lowercased category is matched, so "ICH" and "ich" both pick the ICH
                    // branch; an unmatched category leaves leafObj null and skips the fill step.
                    switch (data.Rows[0]["Category"].ToString().ToLower())
                    {
                        case "elneren":
                            var elnerenVersion = data.Rows[0]["Version"].ToString().ToLower();
                            var pack = FindElnerenMefPackage(elnerenVersion);
                            // When no package matches the version, ?. yields null rather than
                            // throwing.
                            leafObj = pack?.LeafObject.CreateLeafObject();
                            break;
                        case "ich":
                            var ichVersion = data.Rows[0]["Version"].ToString().ToLower();
                            var ichPack = FindIchMefPackage(ichVersion);
                            leafObj = ichPack?.LeafObject.CreateLeafObject();
                            break;
                        case "regional":
                            var regionVersion = data.Rows[0]["Version"].ToString().ToLower();
                            // Regional leaves pick their package by both the "Type" column and the
                            // version, while elneren and ich pick by version alone.
                            var regionType = data.Rows[0]["Type"].ToString().ToLower();
                            var regionPack = FindRegionMefPackage(regionType, regionVersion);
                            leafObj = regionPack?.LeafObject.CreateLeafObject();
                            break;
                    }

                    // The package only creates an empty leaf; its fields are filled here from the
                    // same row that chose the package.
                    leafObj?.Data2Object(data.Rows[0]);
                }
            }
            catch (Exception e)
            {
                // Errors, including a missing column, are logged with the leaf id and not
                // rethrown; if Data2Object was the step that threw, the already created but partly
                // filled leaf is still returned.
                _log.Error("GetLeafInfo: leafId: " + leafId, e);
            }

            return leafObj;
        }
        /// <summary>
        /// Gets all ectd templates.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<IEctdTemplate> GetAllEctdTemplates()
        {
            IList<IEctdTemplate> templates = new List<IEctdTemplate>();
            // Reads the whole template data set on each call; only its first table is used, and
            // the cache is not consulted.
            var templateTable = TemplateManager().GetDataSetTemplate();
            foreach (DataRow row in templateTable.Tables[0].Rows)
            {
                // The try is per row, so a row with a bad key, a missing column or a failing fill
                // is logged and skipped while the other rows continue.
                try
                {
                    long key = Convert.ToInt64(row["TemplateKey"]);
                    var category = row["Category"].ToString().ToLower();
                    IEctdTemplate template = null;
                    switch (category)
                    {

                        case "elneren":
                            var elnerenVersion = row["Version"].ToString().ToLower();
                            // Elneren and ich pass an empty type because their packages are chosen
                            // by version alone.
                            template = ResolveEctdTemplate(category, string.Empty, elnerenVersion);
                            break;
                        case "ich":
                            var ichVersion = row["Version"].ToString().ToLower();
                            template = ResolveEctdTemplate(category, string.Empty, ichVersion);
                            break;
                        case "nodegroup":
                            var version = row["Version"].ToString().ToLower();
                            var type = row["Type"].ToString().ToLower();
                            // Gives the same result as ResolveEctdTemplate with category
                            // "nodegroup", which forwards to this resolver.
                            template = ResolveEctdTemplateByNodeExtension(type, version);
                            break;
                        // Any category other than elneren, ich or nodegroup is treated as a region,
                        // with the "Type" column naming the region.
                        default:
                            var rTempVer = row["Version"].ToString().ToLower();
                            var rTempType = row["Type"].ToString().ToLower();
                            template = ResolveEctdTemplate(category, rTempType, rTempVer);
                            break;
                    }

                    if (template != null)
                    {
                        // The return value of Data2Object becomes DataModel, as in
                        // ResolveEctdTemplate(DataRow); GetEctdTemplatesByCategory discards that
                        // return value.
                        template.DataModel = template.Data2Object(row);
                        templates.Add(template);
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }

            return templates;
        }
        /// <summary>
        /// Gets the ectd template.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="type">The type.</param>
        /// <param name="version">The version.</param>
        /// <returns>IEctdTemplate.</returns>
        public virtual IEctdTemplate ResolveEctdTemplate(string category, string type, string version)
        {
            // A null category throws here. Example: category "XX" with type "xx" and version "1.0"
            // falls to the default branch and asks for the region package "xx" at version "1.0".
            switch (category.ToLower())
            {
                case "elneren":
                    // Null when the agent services know no package for this version.
                    return FindElnerenMefPackage(version)?.EctdTemplate.CreateNewEctdTemplate();
                case "ich":
                    return FindIchMefPackage(version)?.EctdTemplate.CreateNewEctdTemplate();
                case "nodegroup":
                    // For nodegroup the type chooses the package family instead of the category.
                    return ResolveEctdTemplateByNodeExtension(type, version);
                default://Region
                    return FindRegionMefPackage(type, version)?.EctdTemplate.CreateNewEctdTemplate();

            }
        }

        /// <summary>
        /// Gets the ectd templates by category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>IEnumerable.</returns>
        public virtual IEnumerable<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> GetEctdTemplatesByCategory(string category)
        {
            // Templates built below are added both to this collection, so they appear in this
            // call's result, and to the cache through AddCacheTemplate.
            var templates = TemplateManager().GetCacheTemplate();
            var allTemplates = TemplateManager().GetDataSetTemplate();

            // Each branch follows the same steps: it selects rows of this category whose
            // TemplateKey is not among the cached IDs, builds and fills a template per row from
            // the matching package, and returns every template of the category. Example: the cache
            // holds key 5 and the data set has ich rows 5 and 7; only row 7 is built, and both are
            // returned.
            switch (category.ToLower())
            {
                case "elneren":
                    // When the data set is null, no rows are loaded and only cached templates are
                    // returned; the query is lazy, so the key check runs per row during the loop
                    // and sees templates added earlier in it.
                    var row1 = allTemplates == null ? null :
                               from r in allTemplates.Tables[0].Rows.Cast<DataRow>()
                               where r["Category"].ToString().EqualsIgnoreCase(category)
                               where !templates.Select(t => t.ID).Contains(Convert.ToInt64(r["TemplateKey"]))
                               select r;
                    // row1 is null only when the data set was null.
                    if (row1 != null)
                    {
                        foreach (DataRow re in row1)
                        {
                            var version = re["Version"].ToString().ToLower();
                            var mefPackage = FindElnerenMefPackage(version);
                            var template = mefPackage?.EctdTemplate.CreateNewEctdTemplate();
                            if (template != null)
                            {
                                // Only the fill matters here; the return value of Data2Object is
                                // not kept as DataModel.
                                template.Data2Object(re);
                                templates.Add(template);
                                TemplateManager().AddCacheTemplate(template);
                            }
                        }
                    }
                    // Filters on each template's Category property, ignoring case; the result is a
                    // lazy Where over the collection.
                    return templates.Where(t => t.Category.EqualsIgnoreCase(category));
                case "ich":
                    var row2 = allTemplates == null ? null :
                               from r in allTemplates.Tables[0].Rows.Cast<DataRow>()
                               where r["Category"].ToString().EqualsIgnoreCase(category)
                               where !templates.Select(t => t.ID).Contains(Convert.ToInt64(r["TemplateKey"]))
                               select r;
                    if (row2 != null)
                    {
                        foreach (DataRow re in row2)
                        {
                            var version = re["Version"].ToString().ToLower();
                            var mefPackage = FindIchMefPackage(version);
                            var template = mefPackage?.EctdTemplate.CreateNewEctdTemplate();
                            if (template != null)
                            {
                                template.Data2Object(re);
                                templates.Add(template);
                                TemplateManager().AddCacheTemplate(template);
                            }
                        }
                    }
                    return templates.Where(t => t.Category.EqualsIgnoreCase(category));
                case "nodegroup":
                    var row3 = allTemplates == null ? null :
                               from r in allTemplates.Tables[0].Rows.Cast<DataRow>()
                               where r["Category"].ToString().EqualsIgnoreCase(category)
                               where !templates.Select(t => t.ID).Contains(Convert.ToInt64(r["TemplateKey"]))
                               select r;
                    if (row3 != null)
                    {
                        foreach (DataRow re in row3)
                        {
                            var version = re["Version"].ToString().ToLower();
                            var type = re["Type"].ToString().ToLower();
                            // Nodegroup rows resolve through the "Type" column, as in the other
                            // nodegroup branches.
                            var template = ResolveEctdTemplateByNodeExtension(type, version);
                            if (template != null)
                            {
                                template.Data2Object(re);
                                templates.Add(template);
                                TemplateManager().AddCacheTemplate(template);
                            }
                        }
                    }
                    return templates.Where(t => t.Category.EqualsIgnoreCase(category));
                // Any category that is not elneren, ich or nodegroup is handled as regional, using the
                // "Type" column as the region.
                default: //regional
                    // Any category not handled above reaches this branch, including values that
                    // match no template rows, which then return only matching cached templates.
                    var row5 = allTemplates == null ? null :
                               from r in allTemplates.Tables[0].Rows.Cast<DataRow>()
                               where r["Category"].ToString().EqualsIgnoreCase(category)
                               where !templates.Select(t => t.ID).Contains(Convert.ToInt64(r["TemplateKey"]))
                               select r;
                    if (row5 != null)
                    {
                        foreach (DataRow re in row5)
                        {
                            var version = re["Version"].ToString().ToLower();
                            var type = re["Type"].ToString().ToLower();
                            // The lowercased "Type" column names the region for the package
                            // lookup.
                            var mefPackage = FindRegionMefPackage(type, version);
                            var template = mefPackage?.EctdTemplate.CreateNewEctdTemplate();
                            if (template != null)
                            {
                                template.Data2Object(re);
                                templates.Add(template);
                                TemplateManager().AddCacheTemplate(template);
                            }
                        }
                    }
                    return templates.Where(t => t.Category.EqualsIgnoreCase(category));



            }

        }

        /// <summary>
        /// For node groups the "Type" column picks the package family: "ich" and "ich-eaeu" use the
        /// ICH package, "elneren" the ELNEREN package, and "node extension" a container-built EctdTemplate
        /// that ignores the version. Any other type is treated as a region name. A null type
        /// throws.
        /// </summary>
        private IEctdTemplate ResolveEctdTemplateByNodeExtension(string type, string version)
        {
            // Matching uses lowercase. Example: type "ICH-EAEU" becomes "ich-eaeu" and is served
            // by the ICH package for the given version.
            if (type.ToLower() == "ich" || type.ToLower() == "ich-eaeu")
            {
                // Here ?. also guards a null EctdTemplate and a null factory delegate, so each gap
                // gives null rather than an exception.
                return FindIchMefPackage(version)?.EctdTemplate?.CreateNewEctdTemplate?.Invoke();
            }
            else if (type.ToLower() == "elneren")
            {
                return FindElnerenMefPackage(version)?.EctdTemplate?.CreateNewEctdTemplate?.Invoke();
            }
            else if (type.ToLower() == "node extension")
            {
                // Built by the container, so its contents are decided there and not by any
                // package.
                return CreateEctdTemplateInstance();
            }
            // Any other type is passed on as a region name together with the version.
            return FindRegionMefPackage(type, version)?.EctdTemplate?.CreateNewEctdTemplate?.Invoke();
        }

        private VELTATIA.TRS.Common.Region.Core.Package.Interface.IServerMefPackage FindRegionMefPackage(string region, string version)
        {
            // These three helpers only forward to AgentServices, so each call throws if the agent
            // services could not be obtained.
            return AgentServices.FindRegionMefPackage(region, version);
        }

        private VELTATIA.TRS.Common.ICH.Package.Interface.IServerMefPackage FindIchMefPackage(string version)
        {
            return AgentServices.FindIchMefPackage(version);
        }

        private VELTATIA.TRS.Common.ELNEREN.Package.Interface.IServerMefPackage FindElnerenMefPackage(string version)
        {
            return AgentServices.FindElnerenMefPackage(version);
        }

        /// <summary>
        /// Resolves the ectd template.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>IEctdTemplate.</returns>
        public virtual IEctdTemplate ResolveEctdTemplate(DataRow row)
        {
            try
            {
                // A cache hit by TemplateKey is returned as is, without refilling it from this
                // row, so the row's other columns do not affect a cached template.
                var templates = TemplateManager().GetCacheTemplate();
                var category = row["Category"].ToString().ToLower();

                var templateKey = Convert.ToInt64(row["TemplateKey"]);
                var findTemplate = templates.FirstOrDefault(x => x.ID == templateKey);
                if (findTemplate != null)
                {
                    return findTemplate;
                }

                // On a miss, the category switch repeats the one in GetAllEctdTemplates; the new
                // template is not added to the cache.
                IEctdTemplate template = null;

                switch (category)
                {
                    case "elneren":
                        var elnerenVersion = row["Version"].ToString().ToLower();
                        template = ResolveEctdTemplate(category, string.Empty, elnerenVersion);
                        break;
                    case "ich":
                        var ichVersion = row["Version"].ToString().ToLower();
                        template = ResolveEctdTemplate(category, string.Empty, ichVersion);
                        break;
                    case "nodegroup":
                        var version = row["Version"].ToString().ToLower();
                        var type = row["Type"].ToString().ToLower();
                        template = ResolveEctdTemplateByNodeExtension(type, version);
                        break;
                    default:
                        var rTempVer = row["Version"].ToString().ToLower();
                        var rTempType = row["Type"].ToString().ToLower();
                        template = ResolveEctdTemplate(category, rTempType, rTempVer);
                        break;
                }

                if (template != null)
                {
                    // DataModel receives the value that the fill step returns, as in
                    // GetAllEctdTemplates.
                    template.DataModel = template.Data2Object(row);
                }
                return template;
            }
            catch (Exception e)
            {
                // Any failure, such as a non-numeric key or a missing column, is logged and gives
                // null.
                _log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Gets the DTD infos.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <returns>The DTD versions of the region.</returns>
        public virtual IList<string> GetDtdInfos(string region)
        {
            // Region names match without regard to case; an unknown region gives an empty list
            // rather than null.
            var regionDtdInfo = AgentServices.AgentApplication.RegionDtdInfos.Where(r => string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
            return regionDtdInfo?.Select(x => x.RegionDTDVersion).ToList();
        }

        /// <summary>
        /// Gets the DTD infos.
        /// </summary>
        /// <returns>Dictionary{System.StringSystem.Collections.Generic.IList{System.String}}.</returns>
        public virtual IDictionary<string, IList<string>> GetRegionDtdInfos()
        {
            var dtds = AgentServices.AgentApplication.RegionDtdInfos;
            // Distinct compares names with case, while GetDtdInfos ignores case. Example: entries
            // "XX" and "xx" become two keys, and each key lists the DTD versions of both entries.
            var regions = dtds.Select(x => x.RegionName).Distinct().ToList();
            IDictionary<string, IList<string>> result = new Dictionary<string, IList<string>>();

            foreach (var region in regions)
            {
                if (result.ContainsKey(region))
                {
                    continue;
                }

                // Each region scans the full DTD list again through GetDtdInfos.
                var list = GetDtdInfos(region);

                result.Add(region, list);

            }

            return result;
        }

        /// <summary>
        /// Resolves the validation profile.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="version">The version.</param>
        /// <returns>IProfile.</returns>
        public virtual IProfile ResolveValidationProfile(string region, string version)
        {
            // Null when no package exists for the region and version; otherwise a new profile
            // instance from the package.
            return FindRegionMefPackage(region, version)?.Profile.CreateProfileInstance();
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="version">The version.</param>
        /// <returns>The configuration of the region package.</returns>
        public virtual System.Configuration.Configuration GetConfiguration(string region, string version)
        {
            // The package's own Configuration object is returned; when no package matches, the
            // dereference on the next line throws.
            var regionPack = this.FindRegionMefPackage(region, version);
            return regionPack.Configuration;
        }
        /// <summary>
        /// Gets the ich configuration.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>The configuration of the ICH package.</returns>
        public virtual System.Configuration.Configuration GetIchConfiguration(string version)
        {
            // As with the region form, a version with no ICH package throws on the next line.
            var pack = FindIchMefPackage(version);
            return pack.Configuration;
        }

        /// <summary>
        /// Gives the resource table of the region package's plugin resource service; a missing
        /// package throws.
        /// </summary>
        public virtual Hashtable GetResources(string region, string version)
        {
            var regionPack = FindRegionMefPackage(region, version);
            return regionPack.PluginResourceService.Resources;
        }
        /// <summary>
        /// Same case-insensitive filter as GetDtdInfos, returning an empty list for unknown
        /// regions.
        /// </summary>
        public IList<string> GetDtdInfosValid(string region)
        {
            return AgentServices.AgentApplication.RegionDtdInfos.Where(r => string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0)
                .Select(x => x.RegionDTDVersion).ToList();
        }

        /// <summary>
        /// Returns the package's appSettings value for the key when one exists, otherwise
        /// defaultValue. Example: the key is absent for the region and version, so defaultValue is
        /// returned unchanged.
        /// </summary>
        public virtual string GetSpecificConfiguration(string configurationKey, string region, string version, string defaultValue)
        {
            try
            {
                string defaultResult = defaultValue;

                var regionPack = FindRegionMefPackage(region, version);
                // The null-conditional chain is null when the package, its configuration or the
                // key is missing, and each of those cases keeps the default.
                if(regionPack?.Configuration?.AppSettings.Settings[configurationKey]?.Value != null)
                {
                    defaultResult = regionPack?.Configuration?.AppSettings.Settings[configurationKey]?.Value;
                }

                return defaultResult;
            }
            catch (Exception ex)
            {
                // An exception is logged at info level and never reaches the caller, which gets
                // defaultValue.
                _log.Info("Failed to get DisableICHMetadata configuration: ", ex);
                return defaultValue;
            }
        }


    }
}
