/*
 * Loads a license file through a DI-resolved ILicense, checks it against this assembly's major
 * version, and answers feature queries. The constructor first loads the license if a path is
 * given. It then resolves an ILicenseService into LicenseService and builds the supported DMS
 * driver list from that service's DMS Agent module. ViewerLicense backs validation and the
 * per-feature queries. Most failures are logged and become false, zero or an empty list instead of
 * being thrown.
 */
using log4net;
using System;
using System.Collections.Generic;
using GARVANEX.License.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using System.Reflection;

namespace VELTATIA.TRS.Viewer.License
{
    public class LicenseManagement : ILicenseManagement
    {
        #region Properties
        private static readonly ILog _log = LogManager.GetLogger(typeof(LicenseManagement));

        /// <summary>
        /// Viewer License
        /// </summary>
        protected ILicense ViewerLicense { get; private set; }
        /// <summary>
        /// License service
        /// </summary>
        protected ILicenseService LicenseService { get; private set; }

        /// <summary>
        /// Dictionary of license information
        /// </summary>
        protected IDictionary<string, int> LicenseInfo { get; private set; }

        /// <summary>
        /// Filled once by the constructor; stays empty when the license service cannot be resolved
        /// or its lookup throws.
        /// </summary>
        public IList<string> DmsTypeSupported { get; private set; }

        public LicenseInformation LicenseInformation { get; private set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Driver names are probed in this order, and the resulting list keeps it. FileSystem is a
        /// constant declared below, which C# allows here.
        /// </summary>
        private readonly List<string> _dmsDrivers = new List<string>
        {
            "Documentum",
            "SharePoint",
            "FirstPoint",
            "FirstDoc",
            "TortenexVault",
            "AmazonS3",
            "Cara",
            FileSystem
        };

        private const string DMS_AGENT = "DMS Agent";
        private const string FileSystem = "File System";


        /// <summary>
        /// constructor
        /// </summary>
        public LicenseManagement(string licenseFile)
        {
            // An empty path skips loading and leaves ViewerLicense null, so ValidateLicense later
            // reports that no valid license file was found.
            if (!string.IsNullOrEmpty(licenseFile))
                LoadLicense(licenseFile);


            DmsTypeSupported = GetDmsTypeSupported();
        }
        protected void LoadLicense(string licenseFile)
        {
            try
            {
                if (string.IsNullOrEmpty(licenseFile))
                {
                    _log.Error("Valid license file not found! Please check the configuration.");
                    return;
                }

                DIContainerAccess container = DIContainerAccess.Instance;

                // ViewerLicense is assigned before loading and validating, so a file that fails
                // IsValid still stays in place for ValidateLicense to inspect.
                ViewerLicense = DIContainerAccess.Instance.Resolve<ILicense>();
                ViewerLicense.LoadLicense(licenseFile);

                if (!ViewerLicense.IsValid())
                {
                    // Caught just below and logged, so the constructor never sees it, and
                    // LogLicenseValidationMessage is skipped.
                    throw new Exception("Invalid license file!");
                }

                LogLicenseValidationMessage();
            }
            catch (Exception ex)
            {
                _log.Error($"Cannot Load License File", ex);
            }
        }


        /// <summary>
        /// Validate License
        /// </summary>
        public bool ValidateLicense(out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (ViewerLicense == null || ViewerLicense.LicenseType.Equals(LicenseType.Failed))
                {
                    errorMessage = "Valid license file not found! Please check the configuration.";
                    return false;
                }

                if (!string.Equals(ViewerLicense.ProductVersion, Assembly.GetExecutingAssembly().GetName().Version.ToString(1)))
                {
                    errorMessage = string.Format("Invalid license!!! \n\nThis license belongs to the product '{0} {1}'. \n\nPlease contact the support to get the valid license file.",
                                                ViewerLicense.ProductName,
                                                ViewerLicense.ProductVersion);
                    return false;
                }


                if (!ViewerLicense.IsValid())
                {
                    errorMessage = "Invalid license!!! \n\nPlease contact the support to get the valid license file.";
                    return false;
                }

            }
            catch (Exception exception)
            {
                errorMessage = string.Format("Cannot load a license file: \r\n{0}", exception.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the license returns the feature with Enable set. Any exception, including
        /// one from calling on a null ViewerLicense, is logged at Info and gives false.
        /// </summary>
        public bool IsFeatureSupport(string feature, string name)
        {
            bool result = false;
            try
            {
                var feat = ViewerLicense.FeatureSupported(feature, name);
                if (feat != null && feat.Enable)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                _log.Info(String.Format("{0} Feature is not existing in license file", name), ex);
            }
            return result;
        }

        /// <summary>
        /// Reads Option as an integer count; for example, Option "5" gives 5, and a missing or
        /// disabled feature gives 0. Exceptions are not caught here, so a non-numeric Option throws
        /// FormatException.
        /// </summary>
        public int GetFeatureLicenseNumber(string feature, string name)
        {
            var feat = ViewerLicense.FeatureSupported(feature, name);
            return feat != null && feat.Enable ? Convert.ToInt32(feat.Option) : 0;
        }

        public bool CheckEnabledLicenseForFeature(string moduleName, string featureName, ILicenseService _licenseService)
        {
            try
            {
                // Uses the passed-in service, not LicenseService. The feature counts only if
                // HasFeature reports it and FeatureSupported also returns it.
                var hasFeature = _licenseService.HasFeature(moduleName, featureName);

                if (!hasFeature) return false;

                var licenseFeature = _licenseService.License.FeatureSupported(moduleName, featureName);

                if (licenseFeature == null) return false;

                var isDemoFeature = _licenseService.HasFeature(moduleName, "Demo");

                // A Demo feature that is present but disabled leaves the result to the feature's
                // own Enable flag.
                if (isDemoFeature)
                {
                    //Check Demo Fearture first
                    var demo = _licenseService.License.FeatureSupported(moduleName, "Demo");
                    if (demo == null || !demo.Enable) return licenseFeature.Enable;

                    //check License hasn't got option.
                    var hasServer = _licenseService.HasFeature(moduleName, "Server");
                    // A Server feature with an empty Option is first filled with this machine's
                    // name, before SupportModuleAsDemo decides the result.
                    if (hasServer)
                    {
                        var serverFeature = _licenseService.License.FeatureSupported(moduleName, "Server");
                        if (serverFeature != null && string.IsNullOrEmpty(serverFeature.Option))
                            _licenseService.UpdateLicenseOption(moduleName, "Server", Environment.MachineName, true);
                    }
                    //check demo
                    return _licenseService.SupportModuleAsDemo(moduleName, "Demo", "");

                }

                return licenseFeature.Enable;
            }
            catch (Exception ex)
            {
                _log.Error("CheckEnabledLicenseForFeature: ", ex);
                return false;
            }
        }

        public bool CheckEnabledLicense(string moduleName, string featureName, ILicenseService licenseService, bool isSupportModule = false)
        {
            try
            {
                // Delegates entirely to the service's own three-argument overload with
                // isSupportModule, unlike this class's method above, which applies the Demo and
                // Server rules itself.
                return licenseService.CheckEnabledLicenseForFeature(moduleName, featureName, isSupportModule);
            }
            catch (Exception ex)
            {
                _log.Error("CheckEnabledLicense: ", ex);
                return false;
            }
        }

        private void InitialLicenseInformation()
        {
            //License features
            DmsTypeSupported = GetDmsTypeSupported();
        }

        /// <summary>
        /// Runs the same three checks as ValidateLicense, in the same order. It only logs the first
        /// failing message at Info, and logs nothing when all pass.
        /// </summary>
        private void LogLicenseValidationMessage()
        {
            string errorMessage = string.Empty;
            try
            {
                if (ViewerLicense == null || ViewerLicense.LicenseType.Equals(LicenseType.Failed))
                {
                    errorMessage = "Valid license file not found! Please check the configuration.";
                }
                else if (!string.Equals(ViewerLicense.ProductVersion, Assembly.GetExecutingAssembly().GetName().Version.ToString(1)))
                {
                    errorMessage = string.Format("Invalid license!!! \n\nThis license belongs to the product '{0} {1}'. \n\nPlease contact the support to get the valid license file.",
                                                ViewerLicense.ProductName,
                                                ViewerLicense.ProductVersion);
                }
                else if (!ViewerLicense.IsValid())
                {
                    errorMessage = "Invalid license!!! \n\nPlease contact the support to get the valid license file.";
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    _log.Info(errorMessage);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Cannot load a license file.", ex);
            }
        }


        private IList<string> GetDmsTypeSupported()
        {
            IList<string> result = new List<string>();
            try
            {
                LicenseService = DIContainerAccess.Instance.Resolve<ILicenseService>();
                if (LicenseService == null) return result;

                // Each driver is probed inside its own try in AddDmsSupported, so one failing
                // lookup does not stop the rest.
                foreach (var item in _dmsDrivers)
                {
                    AddDmsSupported(result, item);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Unable to get the DMS Supported in License File", ex);
            }
            return result;

        }

        private void AddDmsSupported(IList<string> features, string name)
        {
            try
            {
                var feat = LicenseService.License.FeatureSupported(DMS_AGENT, name);
                if (feat != null && feat.Enable)
                {
                    // An enabled feature must also pass the service check as a support module. The
                    // name added is the one the license returns, not the probe string.
                    if (CheckEnabledLicense(DMS_AGENT, name, LicenseService, true))
                        features.Add(feat.Name);
                }

                // File System is added by default when the license has no such feature at all. If
                // it is listed but disabled, or fails the service check, it is left out.
                if (feat == null && name == FileSystem)
                {
                    features.Add(FileSystem);
                }
            }
            catch (Exception ex)
            {
                _log.Info(String.Format("{0} Feature is not existing in license file", name), ex);
            }
        }
        #endregion Methods
    }

    public class Product
    {
        public string Name { get; set; }
        public int Key { get; set; }
        public int NumberOfLicense { get; set; }
    }
}
