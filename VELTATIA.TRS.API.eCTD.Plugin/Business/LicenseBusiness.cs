/*
 * Extends the core license business with eCTDXPress details. It reads key, holder and type from
 * the ECTDLicense delegate. It sets a product version, built from the executing assembly's product
 * name, only when that license was read and the admin license counts hold a positive eCTDXPress
 * entry. Feature data comes from a single feature check whose null result is dropped.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using log4net;
using Microsoft.Extensions.Configuration;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class LicenseBusiness : Core.Business.LicenseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LicenseBusiness(IConfiguration configuration, NotificationMessageBusiness notificationMessageService, System.Func<WCF.DMS.Repository.Interface.IDmsMetaRepository> dmsMetaRepositoryFactory) : base(configuration, notificationMessageService, dmsMetaRepositoryFactory)
        {
        }

        public List<Core.Models.FeatureInformationModel> GetFeatureInformtion()
        {
            // Wraps one feature check in a list and filters out null, so the result has zero or
            // one entry.
            return new List<FeatureInformationModel> { CheckLicenseForFeature("eCTDXPress", "AutomationService", ECTDLicense) }.Where(x => x != null).ToList();
        }

        public ProductLicenseInformationModel GetEctdXPressLicenseInformation()
        {
            var productLicenseInformation = new ProductLicenseInformationModel();
            // Becomes true only once the license object is actually read, and gates the product
            // version below.
            var eCTDXPressLicenseExistsOnServer = false;
            
            try
            {
                if (ECTDLicense != null)
                {
                    var ectdLicense = ECTDLicense().License;
                    if (ectdLicense != null)
                    {
                        productLicenseInformation.LicenseKey = ectdLicense.SerialNumber;
                        productLicenseInformation.LicenseTo = ectdLicense.RegisteredTo;
                        productLicenseInformation.LicenseType = GetLicenseType(ectdLicense);
                        eCTDXPressLicenseExistsOnServer = true;
                    }
                }
            }
            catch
            {
                // Any exception while reading the license is logged and swallowed, so the model
                // still returns with whatever fields were already set.
                Log.Error("There is no license for ECTD on About Box");
            }

            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // This call is outside the try, so a failure here reaches the caller.
            var licenceInfo = AdminLicenseFunc().LicenseInfo;
            
            // For example, if the license was read but the eCTDXPress count is 0 or the key is
            // absent, ProductVersion stays unset.
            if (eCTDXPressLicenseExistsOnServer && licenceInfo.ContainsKey("eCTDXPress") && licenceInfo["eCTDXPress"] > 0)
            {
                productLicenseInformation.ProductVersion = $"TRS eCTDXPress {fileVersion.ProductName}";
            }
            
            // Features are filled whether or not a license was found.
            productLicenseInformation.Features = GetFeatureInformtion();
            
            return productLicenseInformation;
        }
    }
}
