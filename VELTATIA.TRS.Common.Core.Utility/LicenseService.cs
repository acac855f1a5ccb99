/*
 * Answers licensing questions against a license whose modules hold named features, each with an
 * enabled flag and an option string. The License property loads the license on first use from a
 * path given by the injected license or the LicenseFile app setting. Relative paths are mapped to
 * the application base directory. Most queries look up one feature with FeatureSupported, log any
 * exception and return false or null. Demo checks add a day count to a recorded start date; when
 * no start date is recorded, they write today's date into the license, save the file and reload it
 * under a lock, so the trial starts on the first check. Region checks combine the "All", version,
 * "Demo" and "Server" features, and can write the machine name into the license.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.IO;
using System.Configuration;
using VELTATIA.TRS.Common.Utility.Helper;
using GARVANEX.License.Implementation;
using System.Reflection;
using System.Globalization;

namespace VELTATIA.TRS.Common.Core.Utility
{
    public class LicenseService : ILicenseService
    {
        /// <summary>
        /// Cached license, null until a constructor or SetLicense supplies one or the License
        /// getter first loads it.
        /// </summary>
        private ILicense _license;
        /// <summary>
        /// May be relative; once empty, LicensePath fills it from configuration and caches the
        /// result.
        /// </summary>
        private string _licensePath;

        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards the write, save and reload sequence in UpdateLicenseOption.
        /// </summary>
        private object _lock = "";
        /// <summary>
        /// Guards the start-date write, save and reload sequence in the demo methods and
        /// UpdateStartDateOption.
        /// </summary>
        private object _lockDemo = "";
        public string LicenseDateFormat { get { return _licenseDateFormat; } }
        /// <summary>
        /// Day, comma, full month name, space, four-digit year; demo start dates are written with
        /// it and read back with the same pattern under en-US.
        /// </summary>
        private readonly string _licenseDateFormat = "dd,MMMM yyyy";

        /// <summary>
        /// The license is not read here; the License getter loads it on first access.
        /// </summary>
        public LicenseService() { }

        /// <summary>
        /// Takes an already loaded license, which the License getter then returns without
        /// reloading; a null argument throws when LicensePath is read.
        /// </summary>
        public LicenseService(ILicense license)
        {
            _license = license;
            _licensePath = license.LicensePath;
        }

        /// <summary>
        /// Replaces the cached license and path; every later query and write-back uses them.
        /// </summary>
        public virtual void SetLicense(ILicense license)
        {
            _license = license;
            _licensePath = license.LicensePath;
        }

        public virtual ILicense License
        {
            get
            {
                if (_license == null)
                {
                    // _license is assigned before LoadLicense runs, so if loading throws, later
                    // calls return this object without trying to load again.
                    _license = new LicenseUtility();
                    _license.LoadLicense(GetLicenseFilePath());
                    return _license;
                }
                else
                {
                    return _license;
                }
            }
        }

        /// <summary>
        /// True only when the feature exists, is enabled and, if an option is given, the stored
        /// option equals it exactly; any exception is logged and gives false.
        /// </summary>
        public virtual bool SupportFeatureWithOption(string module, string feature, string option)
        {
            try
            {
                ILicenseFeature supportedFeature = License.FeatureSupported(module, feature);
                if ((supportedFeature != null) && (supportedFeature.Enable))
                {
                    // Ordinal, case-sensitive comparison: option "Pro" matches a stored "Pro" but
                    // not "pro"; a null or empty option skips the check.
                    if ((string.IsNullOrEmpty(option)) || (string.Equals(supportedFeature.Option, option)))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        public virtual bool SupportFeature(string module, string feature)
        {
            // Passing null skips the option comparison, so only existence and the enabled flag
            // count.
            return SupportFeatureWithOption(module, feature, null);
        }

        public virtual bool SupportLanguage(string language, string languageCode)
        {
            // The feature name is built from both parts: ("English", "en") is looked up as
            // "English, en" under the "Languages" module.
            string feature = language + ", " + languageCode;
            bool isSupportLanguage = SupportFeature("Languages", feature);
            return isSupportLanguage;
        }

        /// <summary>
        /// The product name is compared case-insensitively unless ignoredCheckProductName is set;
        /// the version must match exactly. Nothing here is caught, so load errors reach the caller.
        /// </summary>
        public virtual bool VerifyProduct(string productName, string version, bool ignoredCheckProductName = false)
        {
            if (((ignoredCheckProductName) || (String.Compare(License.ProductName, productName, true) == 0)) && ((version == License.ProductVersion)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Rooted paths are used as they are. For relative paths only the file name is kept and
        /// joined to the application base directory, so "config\Region.ilf" resolves to
        /// "&lt;base&gt;\Region.ilf". If that join throws, the raw path is used.
        /// </summary>
        protected virtual string GetLicenseFilePath()
        {
            var path = LicensePath;
            string pathFileFinal;
            if (Path.IsPathRooted(path))
            {
                pathFileFinal = path;
                if (Log.IsInfoEnabled)
                {
                    Log.Info("Using absolute path for license file:" + pathFileFinal);
                }
            }
            else
            {
                try
                {
                    pathFileFinal = new PathHelper().Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(path));
                }
                catch (Exception)
                {
                    pathFileFinal = path;
                }
                
                if (Log.IsInfoEnabled)
                {
                    Log.Info("Using mapped relative path for license file " + pathFileFinal);
                }
            }

            return pathFileFinal;
        }
        /// <summary>
        /// Writes the in-memory _license back to the resolved path. Errors are logged by message
        /// only, so callers that reload next read whatever the file still contains.
        /// </summary>
        protected virtual void SaveLicenseFile()
        {
            try
            {
                _license.Save(GetLicenseFilePath());
            }catch(Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Loads the given file into its own license object on every call, apart from the cached
        /// one. The region is treated as the module and "All" or the version as the feature; either
        /// one enabled gives true. Only the lookups are caught; a load failure reaches the caller.
        /// </summary>
        public bool IsRegionAsModuleSupported(string regionLicenseFile, string region, string version, bool allowAll = true)
        {
            GARVANEX.License.Implementation.License license = new GARVANEX.License.Implementation.License();
            license.LoadLicense(regionLicenseFile);

            Func<string, string, bool> getLic = (module, feature) =>
            {
                try
                {
                    ILicenseFeature supportedFeature = license.FeatureSupported(module, feature);
                    if ((supportedFeature != null) && (supportedFeature.Enable))
                    {
                        return true;
                    }

                    return false;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return false;
                }
            };

            var allLicense = false;
            var versionLicense = false;
            if(allowAll)
            {
                allLicense = getLic(region, "All");
            }

            // The version entry is consulted only when "All" did not grant access, either because
            // it is disabled or missing or because allowAll is false.
            if (!allLicense)
            {
                versionLicense = getLic(region, version);
            }

            return allLicense || versionLicense;
        }

        /// <summary>
        /// While the field is null or empty, reading it pulls the LicenseFile app setting and
        /// caches it. Setting null or empty makes the next read fall back to configuration again.
        /// </summary>
        protected virtual string LicensePath
        {
            get
            {
                if (string.IsNullOrEmpty(_licensePath))
                {
                    _licensePath = ConfigurationManager.AppSettings["LicenseFile"];
                }

                return _licensePath;
            }
            set
            {
                _licensePath = value;
            }
        }

        /// <summary>
        /// The trial length in days is the option of the "Demo" feature, or of the named feature.
        /// The start date is the option of "StartDate", or of startDateName. The demo feature must
        /// be enabled, and the start-date and "Server" features must each be absent or enabled.
        /// </summary>
        public virtual bool SupportModuleAsDemo(string module, string feature = null, string startDateName = "")
        {
            try
            {
                ILicenseFeature supportedFeature = string.IsNullOrEmpty(feature) ? License.FeatureSupported(module, "Demo")
                    : License.FeatureSupported(module, feature);
                ILicenseFeature demoStartDate = License.FeatureSupported(module, string.IsNullOrEmpty(startDateName) ? "StartDate" : startDateName);
                ILicenseFeature serverName = License.FeatureSupported(module, "Server");

                if ((supportedFeature != null) && (supportedFeature.Enable)
                    && ((demoStartDate == null) || (demoStartDate.Enable))
                    && ((serverName == null) || (serverName.Enable)))
                {
                    var trialDays = supportedFeature.Option;
                    var nowDate = DateTime.Now;

                    // Truncated to midnight so the trial comparison works in whole days.
                    DateTime now = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day);

                    var numberOfDays = 0;
                    // A non-numeric or zero day count is rejected and logged; negative counts pass
                    // this check.
                    if(!int.TryParse(trialDays, out numberOfDays)
                        || numberOfDays == 0)
                    {
                        Log.Error(string.Format("SupportModuleAsDemo 1 for region: {0} and {1} and {2} and value is false", module, trialDays, numberOfDays));
                        return false;
                    }
                    var startDate = demoStartDate == null ? string.Empty : demoStartDate.Option;
                    // On the first check the trial starts today. The date is written into the
                    // license, saved and reloaded so that it persists across restarts. The cast
                    // requires the license to be a LicenseUtility, like the one the License getter
                    // creates.
                    if (demoStartDate == null || string.IsNullOrEmpty(startDate))
                    {
                        startDate = now.ToString(_licenseDateFormat);
                        if (License != null)
                        {
                            lock (_lockDemo)
                            {
                                (License as LicenseUtility).UpdateFeatureSupported(module,
                                string.IsNullOrEmpty(startDateName) ? "StartDate" : startDateName,
                                true,
                                startDate);

                                SaveLicenseFile();
                                _license.LoadLicense(GetLicenseFilePath());
                            }
                        }
                    }

                    var date = DateTime.MinValue;
                    var dataParser = new CultureInfo("en-US");
                    // A start date that does not parse in the expected pattern under en-US gives
                    // false.
                    if (!DateTime.TryParseExact(startDate, "dd,MMMM yyyy", dataParser, DateTimeStyles.None, out date))
                    {
                        return false;
                    }

                    var serverMachineName = Environment.MachineName;

                    // With option "30" and a start on day D, the end is D+30: the check passes
                    // through day D+29 and fails from D+30.
                    var demoEndDate = date.AddDays(numberOfDays);
                    // When a "Server" feature exists, its option must equal the machine name
                    // exactly, case included.
                    if (now < demoEndDate
                        && ((serverName == null) || (String.Equals(serverMachineName, serverName.Option))))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Checks presence only; a disabled feature still counts.
        /// </summary>
        public virtual bool HasFeature(string module, string feature)
        {
            try
            {
                ILicenseFeature supportedFeature = License.FeatureSupported(module, feature);
                if ((supportedFeature != null))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// The "All" and version entries are read as tri-state values. If "All" is missing, the
        /// version must be present and enabled. If "All" is enabled, the version may be missing or
        /// enabled, but not disabled. If "All" is disabled, the result is false. After the version
        /// decision, the machine name is recorded and then either the demo check or the server-name
        /// check decides.
        /// </summary>
        public virtual bool SupportRegionAsModule(string module, string version, bool allowAll = true, string featureName = "Server")
        {
            try
            {
                object isVersionSupported = null;
                bool isVersionSupportedBass = false;
                bool isDemoSupported = false;

                // CheckSupportFeature returns null for a missing feature and the enabled flag
                // otherwise. On an exception it returns false, which reads the same as a disabled
                // feature.
                object isAllSupported = CheckSupportFeature(module, "All");
                if (isAllSupported == null)
                {
                    isVersionSupported = CheckSupportFeature(module, version);
                    if (isVersionSupported == null)
                    {
                        isVersionSupportedBass = false;
                    }
                    else if (((isVersionSupported is bool) && ((bool)isVersionSupported)))
                    {
                        isVersionSupportedBass = true;
                    }
                    else
                    {
                        isVersionSupportedBass = false;
                    }
                }
                else if (((isAllSupported is bool) && ((bool)isAllSupported)))
                {
                    isVersionSupported = CheckSupportFeature(module, version);
                    if (isVersionSupported == null || ((isVersionSupported is bool) && ((bool)isVersionSupported)))
                    {
                        isVersionSupportedBass = true;
                    }
                    else
                    {
                        isVersionSupportedBass = false;
                    }
                }
                else if ((isAllSupported is bool) && (!(bool)isAllSupported))
                {
                    // Even when refusing, the machine name is written into the server feature if
                    // that feature is missing or its option is empty.
                    UpdateLicenseOption(module, featureName, Environment.MachineName, true);
                    return false;
                }

                object isDemoSupportedBase = CheckSupportFeature(module, "Demo");
                // Binds the license to the first machine to check it: the name is written only
                // when the feature is missing or its option is empty, and an existing value is
                // kept. IsValidServerName always reads "Server", whatever featureName is.
                UpdateLicenseOption(module, featureName, Environment.MachineName, true);
                if (isDemoSupportedBase != null && ((isDemoSupportedBase is bool) && ((bool)isDemoSupportedBase)))
                {
                    // A demo still needs the version grant; SupportModuleAsDemo then applies the
                    // trial period and its own "Server" comparison.
                    if (!isVersionSupportedBass)
                    {
                        return false;
                    }
                    isDemoSupported = SupportModuleAsDemo(module, null);
                    return isDemoSupported;
                }
                // Without a demo, the "Server" option must equal this machine's name. A missing
                // "Server" feature compares against null and fails.
                var isValidServer = IsValidServerName(module);
                if(!isValidServer)
                {
                    return false;
                }    
                return isVersionSupportedBass;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Requires License.IsValid first. It then applies the same "All" and version rules as
        /// SupportRegionAsModule, and on a version grant checks the feature through
        /// SupportFeatureWithOption. Unlike the module variant, it writes nothing to the license.
        /// </summary>
        public virtual bool SupportRegionAsFeature(string module, string feature, string version, bool allowAll = true, bool checkServerName = true)
        {
            try
            {
                object isVersionSupported = null;
                bool isVersionSupportedBass = false;
                bool isFeatureSupportedBase = false;
                bool isDemoSupported = false;
                bool isValidServer = false;

                bool isLicenseValid = License.IsValid();
                if(!isLicenseValid)
                {
                    Log.Error("license Region.ilf is Invalid");
                    return false;
                }    

                object isAllSupported = CheckSupportFeature(module, "All");
                if (isAllSupported == null)
                {
                    isVersionSupported = CheckSupportFeature(module, version);
                    if (isVersionSupported == null)
                    {
                        isVersionSupportedBass = false;
                    }
                    else if (((isVersionSupported is bool) && ((bool)isVersionSupported)))
                    {
                        isVersionSupportedBass = true;
                        isFeatureSupportedBase = SupportFeatureWithOption(module, feature, null);
                    }
                    else
                    {
                        isVersionSupportedBass = false;
                    }
                }
                else if (((isAllSupported is bool) && ((bool)isAllSupported)))
                {
                    isVersionSupported = CheckSupportFeature(module, version);
                    if (isVersionSupported == null)
                    {
                        isVersionSupportedBass = true;
                        isFeatureSupportedBase = SupportFeatureWithOption(module, feature, null);
                    }
                    else if (((isVersionSupported is bool) && ((bool)isVersionSupported)))
                    {
                        isVersionSupportedBass = true;
                        isFeatureSupportedBase = SupportFeatureWithOption(module, feature, null);
                    }
                    else
                    {
                        isVersionSupportedBass = false;
                    }
                }
                else if ((isAllSupported is bool) && (!(bool)isAllSupported))
                {
                    return false;
                }

                // Under an enabled "All" with a version grant, a feature that is not listed at all
                // counts as granted. A listed but disabled feature stays refused.
                if (!HasFeature(module, feature) && (isAllSupported is bool) && ((bool)isAllSupported) && isVersionSupportedBass)
                    isFeatureSupportedBase = true;

                object isDemoSupportedBase = CheckSupportFeature(module, "Demo");
                if (isDemoSupportedBase != null && ((isDemoSupportedBase is bool) && ((bool)isDemoSupportedBase)))
                {
                    // A demo needs both grants before the trial period is checked.
                    if (!isVersionSupportedBass || !isFeatureSupportedBase)
                    {
                        return false;
                    }
                    isDemoSupported = SupportModuleAsDemo(module, null);
                    return isDemoSupported;
                }

                // Skippable; when on, a missing or different "Server" option refuses.
                if (checkServerName)
                {
                    isValidServer = IsValidServerName(module);
                    if (!isValidServer) return false;
                }    
                // The feature flag is only ever set to true together with the version flag, so the
                // result amounts to both being true.
                if (isVersionSupportedBass && !isFeatureSupportedBase) return false;
                return isVersionSupportedBass || isFeatureSupportedBase;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match of Environment.MachineName against the "Server" option. A
        /// missing feature or any exception gives false without logging.
        /// </summary>
        public virtual bool IsValidServerName(string module)
        {
            try
            {
                var serverMachineName = Environment.MachineName;

                ILicenseFeature serverName = License.FeatureSupported(module, "Server");
                if (String.Equals(serverMachineName, serverName?.Option)) return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a boxed bool for a present feature and null for a missing one. Callers must test
        /// for null before testing the bool.
        /// </summary>
        public virtual object CheckSupportFeature(string module, string feature)
        {
            try
            {
                ILicenseFeature supportedFeature = License.FeatureSupported(module, feature);
                if (supportedFeature == null)
                {
                    return null;
                }

                return supportedFeature.Enable;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Writes only when the feature is missing and allowAdd is set, or when it is enabled with
        /// an empty option. A non-empty option is never overwritten, and an empty optionValue
        /// writes nothing. Written features are enabled. Failures are logged as warnings.
        /// </summary>
        public virtual void UpdateLicenseOption(string moduleName, string featureName, string optionValue, bool allowAdd = false)
        {
            try
            {
                ILicenseFeature feateObject = License.FeatureSupported(moduleName, featureName);
                if (feateObject == null && !allowAdd)
                {
                    return;
                }

                if (feateObject == null || feateObject.Enable)
                {
                    var valueTemp = feateObject == null ? string.Empty : feateObject.Option;
                    if (feateObject == null || string.IsNullOrEmpty(valueTemp))
                    {
                        if (License != null)
                        {
                            if (!string.IsNullOrEmpty(optionValue))
                            {
                                // The in-memory write, the save and the reload stay together under
                                // the lock so that the cached license matches the file.
                                lock (_lock)
                                {
                                    (License as LicenseUtility).UpdateFeatureSupported(moduleName, featureName, true, optionValue);
                                    SaveLicenseFile();
                                    _license.LoadLicense(GetLicenseFilePath());
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warn(string.Format("Update license option failed: module = {0}, feature = {1}, options = {2} ", moduleName, featureName, optionValue), ex);
            }
        }

        /// <summary>
        /// Wraps License.IsValid so that load or validation exceptions are logged and give false.
        /// </summary>
        public bool IsValid()
        {
            var isValid = false;
            try
            {
                isValid = License.IsValid();
            }
            catch(Exception ex)
            {
                Log.Error(ex);
                return isValid;
            }
            return isValid;
        }

        /// <summary>
        /// Like the three-argument overload, but the trial days come from one module and the start
        /// date from another. There is no "Server" check. An empty day count means unlimited, so
        /// the result is true.
        /// </summary>
        public virtual bool SupportModuleAsDemo(string fmodule, string ffeature, string dmodule, string dfeature)
        {
            try
            {
                ILicenseFeature supportedFeature = string.IsNullOrEmpty(ffeature) ? License.FeatureSupported(fmodule, "Demo")
                    : License.FeatureSupported(fmodule, ffeature);
                ILicenseFeature demoStartDate = License.FeatureSupported(dmodule, string.IsNullOrEmpty(dfeature) ? "StartDate" : dfeature);

                if ((supportedFeature != null) && (supportedFeature.Enable))
                {
                    var trialDays = supportedFeature.Option;
                    var nowDate = DateTime.Now;

                    DateTime now = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day);

                    var numberOfDays = 0;
                    if (string.IsNullOrEmpty(trialDays))
                    {
                        return true;
                    }    
                    if (!int.TryParse(trialDays, out numberOfDays)
                        || numberOfDays == 0)
                    {
                        Log.Error(string.Format("SupportModuleAsDemo 1 for region: {0} and {1} and {2} and value is false", fmodule, trialDays, numberOfDays));
                        return false;
                    }
                    // Zero was rejected above, so this admits only negative counts: "-1" gives
                    // true, "0" gives false, "abc" gives false.
                    if(numberOfDays <= 0)
                    {
                        return true;
                    }    

                    // A start-date feature that is present but disabled ends the demo.
                    if (demoStartDate != null && !demoStartDate.Enable)
                    {
                        return false;
                    }

                    var startDate = demoStartDate == null ? string.Empty : demoStartDate.Option;
                    // As in the other overload, a missing start date is set to today and saved,
                    // under the dmodule entry.
                    if (demoStartDate == null || string.IsNullOrEmpty(startDate))
                    {
                        startDate = now.ToString(_licenseDateFormat);
                        if (License != null)
                        {
                            lock (_lockDemo)
                            {
                                (License as LicenseUtility).UpdateFeatureSupported(dmodule,
                                string.IsNullOrEmpty(dfeature) ? "StartDate" : dfeature,
                                true,
                                startDate);

                                SaveLicenseFile();
                                _license.LoadLicense(GetLicenseFilePath());
                            }
                        }
                    }

                    var date = DateTime.MinValue;
                    var dataParser = new CultureInfo("en-US");
                    if (!DateTime.TryParseExact(startDate, "dd,MMMM yyyy", dataParser, DateTimeStyles.None, out date))
                    {
                        return false;
                    }

                    var serverMachineName = Environment.MachineName;

                    var demoEndDate = date.AddDays(numberOfDays);
                    // Start plus the day count, compared against today at midnight; the end day
                    // itself is outside the trial.
                    if (now < demoEndDate)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// The first argument is used as the module and the second as the feature. Returns null
        /// when the feature is missing or disabled or on an error, 0 when the option is not an
        /// integer, and the parsed number otherwise.
        /// </summary>
        public int? GetNumberOfLicense(string feature, string licenseName)
        {
            try
            {
                ILicenseFeature supportedFeature = License.FeatureSupported(feature, licenseName);
                if ((supportedFeature == null) || (!supportedFeature.Enable))
                {
                    return null;
                }

                int result;
                if (!int.TryParse(supportedFeature.Option, out result))
                {
                    return 0;
                }

                return result;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Splits the option on '|' and drops empty pieces: "5|30|0" gives ["5","30","0"], while
        /// "5||0" gives ["5","0"], which the three-part callers reject. An option without '|' gives
        /// null.
        /// </summary>
        public virtual string[] ExtractFeatureOption(string feature, string licenseName)
        {
            try
            {
                ILicenseFeature supportedFeature = License.FeatureSupported(feature, licenseName);
                if ((supportedFeature == null) || (!supportedFeature.Enable))
                {
                    return null;
                }

                var valueOption = supportedFeature.Option;
                if (!string.IsNullOrEmpty(valueOption) && !string.IsNullOrWhiteSpace(valueOption) && valueOption.Contains("|"))
                    return valueOption.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Expects three parts: a count, a day count and a start marker. With zero days the third
        /// part must be a non-zero integer. With positive days it must be a yyyyMMdd date. A
        /// negative day count passes without the third part being checked.
        /// </summary>
        public virtual bool HasFeatureDemo(string feature, string licenseName)
        {
            try
            {
                var optionExtracted = ExtractFeatureOption(feature, licenseName);
                if (optionExtracted == null || optionExtracted.Length != 3) return false;

                DateTime startDate = DateTime.MinValue;
                var dataParser = new CultureInfo("en-US");
                var numberOfDays = 0;
                if (!int.TryParse(optionExtracted[1], out numberOfDays)) return false;
                if (numberOfDays == 0)
                {
                    int dateTrackData = 0;
                    if (!int.TryParse(optionExtracted[2], out dateTrackData)) return false;
                    if (dateTrackData == 0) return false;
                }

                if (numberOfDays > 0 && !DateTime.TryParseExact(optionExtracted[2], "yyyyMMdd", dataParser, DateTimeStyles.None, out startDate))
                {
                    return false;
                }

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the second part is a positive integer; the start date is not examined. A null
        /// or short array throws and gives false.
        /// </summary>
        public virtual bool HasFeatureDemoWithoutCheckStartDate(string feature, string licenseName, string[] optionExtracted)
        {
            try
            {
                var dateTrackCount = 0;
                if (!int.TryParse(optionExtracted[1], out dateTrackCount)) return false;
                if (dateTrackCount <= 0) return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// int.Parse throws on a non-integer day count, and the catch turns that into false. The
        /// trial is active while today at midnight is before the start plus the days:
        /// "3|30|&lt;start&gt;" expires on the thirtieth day after start.
        /// </summary>
        public virtual bool SupportFeatureAsDemo(string feature, string licenseName, string[] optionExtracted)
        {
            try
            {
                var trialDays = int.Parse(optionExtracted[1]);
                var dataParser = new CultureInfo("en-US");
                DateTime startDate = DateTime.MinValue;
                if(!DateTime.TryParseExact(optionExtracted[2], "yyyyMMdd", dataParser, DateTimeStyles.None, out startDate))
                {
                    return false;
                }

                var nowDate = DateTime.Now;

                DateTime now = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day);

                var endDate = startDate.AddDays(trialDays);

                if (now >= endDate) return false;
   
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns a placeholder start of "0" into today before anything is read, so the following
        /// extraction already sees the saved date. The option reads count|days|start. With
        /// isSupportModule the count must be positive; otherwise both the count and the days must
        /// be non-negative. Positive days make the result depend on the trial period.
        /// </summary>
        public bool CheckEnabledLicenseForFeature(string featureName, string licenseName, bool isSupportModule = false)
        {
            try
            {
                UpdateStartDateOption(featureName, licenseName);

                var hasFeature = HasFeature(featureName, licenseName);
                if (!hasFeature) return false;

                ILicenseFeature supportedFeature = License.FeatureSupported(featureName, licenseName);
                if (supportedFeature == null) return false;

                var optionExtracted = ExtractFeatureOption(featureName, licenseName);
                // ExtractFeatureOption returns null for disabled features, so only enabled ones
                // get past this line.
                if (optionExtracted == null || optionExtracted.Length != 3) return false;
                var numberTranslationReview = 0;
                if (!int.TryParse(optionExtracted[0], out numberTranslationReview)) return false;
                var numberOfDays = 0;
                if (!int.TryParse(optionExtracted[1], out numberOfDays)) return false;
                if (isSupportModule)
                {
                    if (numberTranslationReview <= 0) return false;
                }
                else
                {
                    if ((numberTranslationReview < 0) || (numberOfDays < 0)) return false;
                }   

                var hasFeatureDemo = HasFeatureDemoWithoutCheckStartDate(featureName, licenseName, optionExtracted);
                if (hasFeatureDemo)
                {
                    return SupportFeatureAsDemo(featureName, licenseName, optionExtracted);
                }

                // Non-demo case: for example "10|0|1" returns the enabled flag, which is true
                // because the extraction above succeeded.
                return supportedFeature.Enable;
            }

            catch (Exception ex)
            {
                Log.Error("CheckEnabledLicenseForFeature: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when it writes. That needs three parts, a positive day count, and a
        /// third part that is not a yyyyMMdd date but exactly "0". Then "10|30|0" becomes "10|30|"
        /// followed by today as yyyyMMdd, which is saved and reloaded. Every other case returns
        /// false without changes.
        /// </summary>
        public bool UpdateStartDateOption(string feature, string licenseName)
        {
            try
            {
                var optionExtracted = ExtractFeatureOption(feature, licenseName);
                if (optionExtracted == null || optionExtracted.Length != 3) return false;
                var startDate = DateTime.MinValue;
                var dataParser = new CultureInfo("en-US");
                var numberOfDays = 0;
                if (!int.TryParse(optionExtracted[1], out numberOfDays)) return false;
                // A zero day count with a non-zero integer third part passes here, but the
                // positive-days condition below is false, so nothing is written.
                if (numberOfDays == 0)
                {
                    int dateTrackData = 0;
                    if (!int.TryParse(optionExtracted[2], out dateTrackData)) return false;
                    if (dateTrackData == 0) return false;
                }

                if (numberOfDays > 0 && !DateTime.TryParseExact(optionExtracted[2], "yyyyMMdd", dataParser, DateTimeStyles.None, out startDate))
                {
                    if (optionExtracted[2] == "0")
                    {
                        if (License == null) return false;
                        lock (_lockDemo)
                        {
                            var nowDate = DateTime.Now;

                            DateTime now = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day);
                            (License as LicenseUtility).UpdateFeatureSupported(feature, licenseName, true, optionExtracted[0] + "|" + optionExtracted[1] + "|" + now.ToString("yyyyMMdd"));
                            SaveLicenseFile();
                            _license.LoadLicense(GetLicenseFilePath());
                        }
                        return true;
                    }
                    return false;
                }

                return false;

            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
