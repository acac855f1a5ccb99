using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.API.Viewer.Plugin
{
    /// <summary>
    /// The viewer's licence checks. The viewer licence names the dossier kinds the viewer opens
    /// as features of the "Viewer" module (an ICH region such as "US", "eCTD4" plus a region,
    /// "EAEU" plus a region, a non-eCTD subtype such as "eCopy"), and counts its seats per
    /// feature ("ViewerVLM", "WorkflowEdit", ...) in the viewer product's licence information.
    /// </summary>
    public class LicenseBusiness : Core.Business.LicenseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ViewerModule = "Viewer";
        private const string ECTD4 = "eCTD4";
        private const string EAEU = "EAEU";
        private const string ESGNextGen = "ESGNextGen";

        /// <summary>
        /// EAEU member states.
        /// </summary>
        private static readonly string[] EaeuStates = { "AM", "BY", "KZ", "KG", "RU" };

        public LicenseBusiness(IConfiguration configuration, NotificationMessageBusiness notificationMessageService, Func<IDmsMetaRepository> dmsMetaRepositoryFactory)
            : base(configuration, notificationMessageService, dmsMetaRepositoryFactory)
        {
        }

        /// <summary>
        /// Whether the licence lets the viewer open dossiers of this kind ("US", "eCTD4US",
        /// "EAEUKZ", ...). No viewer licence means no.
        /// </summary>
        public bool GetDtdSupport(string dtdName)
        {
            return !string.IsNullOrEmpty(dtdName) && SupportViewerFeature(dtdName);
        }

        public bool IsSupportNonEctd(string subtype)
        {
            return !string.IsNullOrEmpty(subtype) && SupportViewerFeature(subtype);
        }

        /// <summary>
        /// An eCTD 4 dossier needs the eCTD 4 licence of its region, any other the region's.
        /// </summary>
        public bool CheckLicenseMixDossier(string dossierType, string region)
        {
            return string.Equals(dossierType, ECTD4, StringComparison.OrdinalIgnoreCase)
                ? GetDtdSupport(ECTD4 + region)
                : GetDtdSupport(region);
        }

        public bool CheckDTDSupport(long dossierKey)
        {
            var dossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>(e => e.GetDossier(dossierKey));
            if (dossier == null)
            {
                return false;
            }
            if (dossier.DossierType == "Non-eCTD")
            {
                return IsSupportNonEctd(dossier.Subtype);
            }
            if (dossier.DossierType == EAEU)
            {
                return GetDtdSupport(EAEU + dossier.Region);
            }
            return CheckLicenseMixDossier(dossier.DossierType, dossier.Region);
        }

        public bool CheckESGLicense()
        {
            return SupportViewerFeature(ESGNextGen);
        }

        /// <summary>
        /// Seats of a viewer feature in the viewer product's licence information; 0 when the
        /// licence has none.
        /// </summary>
        public int GetNumberOfLicenseViewerByFeature(string feature)
        {
            try
            {
                var licenseInfo = ViewerGARVANEXLicenseFunc?.Invoke()?.LicenseInfo;
                return licenseInfo != null && licenseInfo.TryGetValue(feature, out var count) ? count : 0;
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot read the number of '{feature}' licences", ex);
                return 0;
            }
        }

        /// <summary>
        /// The viewer licence (key, owner, type) and its features, each named in the user's language.
        /// </summary>
        public ProductLicenseInformationModel GetViewerLicenseInformation(IStringLocalizer localizer)
        {
            var information = new ProductLicenseInformationModel();
            try
            {
                var license = ViewerLicense?.Invoke()?.License;
                if (license != null)
                {
                    information.LicenseKey = license.SerialNumber;
                    information.LicenseTo = license.RegisteredTo;
                    information.LicenseType = GetLicenseType(license);
                }
            }
            catch (Exception ex)
            {
                Log.Error("There is no viewer licence", ex);
            }

            information.Features = GetListDTDSupport().Concat(GetListDTDeCTD4Support()).Concat(GetListDTDEAEUSupport())
                .Select(name => new FeatureInformationModel { Name = localizer?[name]?.Value ?? name, Enabled = true, Description = string.Empty })
                .ToList();
            return information;
        }

        public List<string> GetListDTDSupport()
        {
            return EctdRegions.Where(GetDtdSupport).ToList();
        }

        public List<string> GetListDTDeCTD4Support()
        {
            return EctdRegions.Where(region => GetDtdSupport(ECTD4 + region)).ToList();
        }

        /// <summary>
        /// EAEU member states the licence enables.
        /// </summary>
        public List<string> GetListDTDEAEUSupport()
        {
            return EaeuStates.Where(state => GetDtdSupport(EAEU + state)).ToList();
        }

        /// <summary>
        /// The eCTD regions the viewer has templates for.
        /// </summary>
        private static IEnumerable<string> EctdRegions
        {
            get { return DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<string>>(e => e.GetSupportedEctdRegions()); }
        }

        private bool SupportViewerFeature(string feature)
        {
            try
            {
                var service = ViewerLicense?.Invoke();
                return service != null && service.SupportFeature(ViewerModule, feature);
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot check the viewer licence for '{feature}'", ex);
                return false;
            }
        }
    }
}
