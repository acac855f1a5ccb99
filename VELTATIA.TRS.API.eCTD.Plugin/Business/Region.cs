/*
 * Builds region view models for an eCTD plugin from factory delegates that Unity injects as
 * dependencies. The supported regional DTDs are taken from the application's region DTD list. Only
 * entries that are not outdated and that have both a regional template and a region package are
 * kept. For a named application, the latest submission decides two things: whether the UI may
 * select a region, and which supported region label matches it. Each async method does its work
 * synchronously and returns the result as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class Region : IDisposable
    {
        /// <summary>
        /// Filled on the first read of ServiceHelper and reused after that. It stays null while
        /// GetServiceHelper is unset.
        /// </summary>
        private IServiceHelper _serviceHelper = null;
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = this.GetServiceHelper();
                }

                return this._serviceHelper;
            }
        }

        [Dependency]
        public Func<ITrsApplication> GetClientMEFPackageFunc { get; set; }

        [Dependency]
        public Func<EctdCommon> GetEctdCommonFunc { get; set; }

        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationFunc { get; set; }
        public async Task<List<RegionViewModel>> GetSupportingRegionDTDList()
        {
            var result = new List<RegionViewModel>();

            // The TRS application supplies both the region DTD list and the lookup for region
            // packages.
            ITrsApplication application = this.GetClientMEFPackageFunc();
            foreach (var regDtd in application.RegionDtdInfos.Where(t => !t.IsOutdatedDTD))
            {
                // Only the first regional template for this region name and DTD version is used.
                // Regions that have no template are skipped.
                IEctdTemplate template = this.ServiceHelper.TemplateManager.GetEctdTemplatesByCategory<Common.Core.Logic.EctdTemplate>("REGIONAL", regDtd.RegionName, regDtd.RegionDTDVersion).FirstOrDefault();
                if (template == null)
                    continue;
                // The cast yields null for a package of any other type, so such a region is
                // dropped just like one with no package.
                var regionDtdPackage = application.FindRegionMefPackage(regDtd.RegionName, regDtd.RegionDTDVersion) as Common.Region.Core.Package.Interface.IClientMefPackage;
                if (regionDtdPackage != null)
                {
                    // For example, region "eu" with version "3.0.4" gives the label "EU 3.0.4".
                    string name = string.Format("{0} {1}", regDtd.RegionName.ToUpper(), regDtd.RegionDTDVersion);
                    string startSequence = regionDtdPackage.EctdRegionDtd.StartSequence;
                    result.Add(new RegionViewModel()
                    {
                        Region = name,
                        StartSequence = startSequence,
                        RegionName = regDtd.RegionName,
                        RegionDTDVersion = regDtd.RegionDTDVersion
                    });
                }
            }

            return await Task.FromResult(result);
        }

        public async Task<bool> GetStatusAllowSelectRegionInUI(string applicationName)
        {
            var submisisons = this.GetEctdApplicationFunc().GetSubmisisons(applicationName);
            var submission = this.GetEctdCommonFunc().GetLatestSubmission(submisisons as Common.Core.Logic.SubmissionCollection);
            // The latest submission's region and version pick the package whose DTD rules decide
            // whether region selection is enabled.
            var region = submission.Region;
            var regionVersion = submission.RegionVersion;
            var regionDtdPackage = this.GetClientMEFPackageFunc().FindRegionMefPackage(region, regionVersion) as Common.Region.Core.Package.Interface.IClientMefPackage;
            // Returns false when no package matches that region and version.
            return await Task.FromResult(regionDtdPackage != null && regionDtdPackage.EctdRegionDtd.EnableSelectRegion(region, regionVersion));
        }
        public async Task<RegionViewModel> GetLatestRegionDtdOfApplication(List<Common.Win.Interface.IRegionDTDInfo> supportingRegionInfo, string applicationName)
        {
            var result = new RegionViewModel();
            var submisisons = this.GetEctdApplicationFunc().GetSubmisisons(applicationName);
            var latestSubmission = this.GetEctdCommonFunc().GetLatestSubmission(submisisons as Common.Core.Logic.SubmissionCollection);

            // Looks for an exact match on the lowercased submission region and the DTD version.
            // Region names in supportingRegionInfo are compared as given, so only lowercase names
            // can match here.
            result.Region = supportingRegionInfo.Where(r => r.RegionName == latestSubmission.Region.ToLower() && r.RegionDTDVersion == latestSubmission.RegionVersion)
                    .Select(r => string.Format("{0} {1}", r.RegionName.ToUpper(), r.RegionDTDVersion))
                    .FirstOrDefault();
            // If no exact match is found, this falls back to the first supported entry for the
            // same region, whatever its version. Region stays null when neither lookup matches,
            // and the other view model fields keep their defaults.
            if (string.IsNullOrEmpty(result.Region))
            {
                result.Region = supportingRegionInfo.Where(r => r.RegionName == latestSubmission.Region.ToLower())
                  .Select(r => string.Format("{0} {1}", r.RegionName.ToUpper(), r.RegionDTDVersion))
                  .FirstOrDefault();
            }

            return await Task.FromResult(result);
        }

        public void Dispose()
        {
            // Clears the three factory delegates used by the public methods. GetServiceHelper and
            // the cached helper are left as they are.
            this.GetClientMEFPackageFunc = null;
            this.GetEctdApplicationFunc = null;
            this.GetEctdCommonFunc = null;
        }
    }
}
