/*
 * Serves region DTD and package lookups to validation code through IObjectGenerator. Every lookup
 * goes through TrsApplication, which is fetched lazily from the injected factory. The version
 * queries read its RegionDtdInfos, and the profile, configuration and resource methods find a
 * package by region and version, or by version alone for ICH. The template and leaf members of the
 * interface are implemented explicitly and throw NotImplementedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using VELTATIA.TRS.Validation.Region.Core.Interface;
using log4net;
using Unity;
using Configuration = System.Configuration.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    public class ValClientObjectGenerator : IObjectGenerator
    {
        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }

        protected ITrsApplication _trsApplication;
        /// <summary>
        /// Calls the factory on first use and caches the result. If no factory was injected, this
        /// stays null and the members below throw a null reference.
        /// </summary>
        protected ITrsApplication TrsApplication {
            get {
                if (_trsApplication == null && GetTrsApplication != null)
                    _trsApplication = GetTrsApplication();
                return _trsApplication;
            }
        }

        private IValClientMefPackage FindRegionMefPackage(string region, string version) {
            return TrsApplication.FindRegionMefPackage(region, version) as IValClientMefPackage;
        }

        private IValClientMefPackage FindIchMefPackage(string version) {
            return TrsApplication.FindIchMefPackage(version) as IValClientMefPackage;
        }

        public virtual IList<string> GetDtdInfos(string region)
        {
            // Region names match regardless of case, so "eu" finds entries stored as "EU". The
            // result holds every matching RegionDTDVersion, outdated ones included, or is an empty
            // list.
            var dtdInfosForRegion = TrsApplication.RegionDtdInfos.Where(r => string.Compare(r.RegionName, region,
                StringComparison.InvariantCultureIgnoreCase) == 0);
            return dtdInfosForRegion.Select(x => x.RegionDTDVersion).ToList();
        }

        public virtual IList<string> GetDtdInfosValid(string region)
        {
            // Works like GetDtdInfos but drops entries whose IsOutdatedDTD flag is set.
            var dtdInfosForRegion = TrsApplication.RegionDtdInfos.Where(r => string.Compare(r.RegionName, region,
                StringComparison.InvariantCultureIgnoreCase) == 0 && !r.IsOutdatedDTD);
            return dtdInfosForRegion.Select(x => x.RegionDTDVersion).ToList();
        }

        public virtual IDictionary<string, IList<string>> GetRegionDtdInfos()
        {
            var polices = TrsApplication.RegionDtdInfos;
            // Distinct here is case-sensitive while GetDtdInfos is not, so the names "EU" and "eu"
            // become two keys, and each key lists the versions of both.
            var regions = polices.Select(x => x.RegionName).Distinct().ToList();
            IDictionary<string, IList<string>> regionDtds = new Dictionary<string, IList<string>>();
            foreach (var region in regions)
            {
                if (regionDtds.ContainsKey(region))
                {
                    continue;
                }

                var versions = GetDtdInfos(region);
                regionDtds.Add(region, versions);
            }
            return regionDtds;
        }

        public virtual IProfile ResolveValidationProfile(string region, string version)
        {
            var package = FindRegionMefPackage(region, version);
            // Returns null when no package matches. A matching package whose Profile is null
            // throws.
            return package?.Profile.CreateProfileInstance();
        }

        public virtual Configuration GetConfiguration(string region, string version)
        {
            // These lookups do not check for a missing package, so a missing package reaches the
            // caller as a NullReferenceException. The returned configuration may itself be null
            // when the package has no config file.
            var package = FindRegionMefPackage(region, version);
            return package.Configuration;
        }

        /// <summary>
        /// Get ICH configuration
        /// </summary>
        /// <returns></returns>
        public virtual Configuration GetIchConfiguration(string version) {
            var package = FindIchMefPackage(version);
            return package.Configuration;
        }

        public virtual Hashtable GetResources(string region, string version)
        {
            var package = FindRegionMefPackage(region, version);
            return package.PluginResourceService.Resources;
        }

        #region "Not IMPLEMENT"
        ILeafObject IObjectGenerator.GetLeafInfo(long leafId)
        {
            throw new NotImplementedException();
        }
        IEnumerable<IEctdTemplate> IObjectGenerator.GetAllEctdTemplates()
        {
            throw new NotImplementedException();
        }
        IEctdTemplate IObjectGenerator.ResolveEctdTemplate(string category, string type, string version)
        {
            throw new NotImplementedException();
        }

        IEnumerable<IEctdTemplate> IObjectGenerator.GetEctdTemplatesByCategory(string category)
        {
            throw new NotImplementedException();
        }

        IEctdTemplate IObjectGenerator.ResolveEctdTemplate(System.Data.DataRow row)
        {
            throw new NotImplementedException();
        }
        #endregion

        private readonly ILog _log = LogManager.GetLogger(typeof(ValClientObjectGenerator));
        /// <summary>
        /// Read specific configuration by key in the appSettings of the package configuration
        /// </summary>
        /// <param name="configurationKey"></param>
        /// <param name="region"></param>
        /// <param name="version"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public virtual string GetSpecificConfiguration(string configurationKey, string region, string version, string defaultValue)
        {
            try
            {
                var result = defaultValue;
                var package = FindRegionMefPackage(region, version);
                if (package?.Configuration?.AppSettings.Settings[configurationKey]?.Value != null)
                {
                    result = package?.Configuration?.AppSettings.Settings[configurationKey]?.Value;
                }

                return result;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return defaultValue;
            }
        }
    }
}
