/*
 * Resolves a requested template name to a file on disk and returns that file loaded as an
 * XmlDocument. GetTemplateXml passes the name to GetMetadataOptions. That method picks a plugin
 * directory pattern and a subfolder from the name's prefix or suffix, finds the file through
 * GetTemplateFilePath or GetTemplateFilePathSection, and stores the resolved path in the
 * process-wide MemoryCache keyed by the requested name. Names starting with JobQueueOptions go to
 * GetJobQueueOptions instead, which merges a common base file with per-region files into one
 * document. The instance flags _isReport and _isFindIchPackage are set by GetMetadataOptions
 * before it calls GetTemplateFilePath, and they switch that method to a lookup through per-system
 * configuration files.
 */
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;
using log4net;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace VELTATIA.TRS.WCF.DB.Service
{
    public class MetaDataService : DBAccess, IMetaDataService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private AppSetting _appSetting;
        private IObjectGenerator _objectGenerator;

        [global::Unity.Dependency]
        public Func<AppSetting> GetConfiguration { get; set; }

        /// <summary>
        /// App setting from configuration file
        /// </summary>
        protected AppSetting Configuration
        {
            get
            {
                // GetConfiguration runs on first access and its result is kept for later reads; a
                // null result means the factory is called again on the next access.
                if (_appSetting == null) _appSetting = GetConfiguration();
                return _appSetting;
            }
        }

        [global::Unity.Dependency]
        public ValAppSetting ValAppSetting { get; set; }

        [global::Unity.Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        public IObjectGenerator ObjectGeneratorInstance
        {
            get
            {
                // Returns null when no CreateObjectGenerator factory was injected; report-mode
                // lookups in GetTemplateFilePath call through this instance, so those lookups need
                // the factory.
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }

                return _objectGenerator;
            }
        }

        /// <summary>
        /// MemoryCache.Default is shared across the process, so resolved paths outlive this
        /// instance and are keyed only by the requested name; entries are added as NotRemovable and
        /// nothing here evicts them.
        /// </summary>
        private readonly ObjectCache cache = MemoryCache.Default;
        /// <summary>
        /// Set by GetMetadataOptions just before a GetTemplateFilePath call; when true, that call
        /// resolves through a system configuration file instead of scanning plugin directories.
        /// </summary>
        private bool _isReport = false;
        /// <summary>
        /// Only read while _isReport is true; it selects GetIchConfiguration, keyed by version
        /// alone, over GetConfiguration.
        /// </summary>
        private bool _isFindIchPackage = false;
        public override string Name { get; } = "METADATAOPTION";

        public MetaDataService() : base() { }

        /// <summary>
        /// Public entry point; all routing and caching happen in GetMetadataOptions.
        /// </summary>
        public XmlDocument GetTemplateXml(string fileName)
        {
            return GetMetadataOptions(fileName);
        }


        private XmlDocument GetMetadataOptions(string fileName)
        {
            using (LogTimerFactory.XMLProcessTimer(Log, "GetMetadataOptions"))
            {
                XmlDocument metaDataXml = new XmlDocument();
                try
                {
                    string templateFilePath;
                    if (!this.cache.Contains(fileName)) // NOT cache.Contains(fileName)
                    {
                        // Both flags are instance state read by GetTemplateFilePath, so they are
                        // cleared first; otherwise flags left from an earlier report request would
                        // put the Templates lookup below into report mode.
                        this._isReport = false;
                        this._isFindIchPackage = false;
                        string serverPluginPath = this.PackagePath;
                        // A relative package path is anchored at RootPath, which may itself have
                        // been anchored at contentRoot.
                        if (Path.IsPathRooted(serverPluginPath))
                        {
                            if (Log.IsInfoEnabled) Log.Info("Using absolute path for server plugin dir " + serverPluginPath);
                        }
                        else
                        {
                            string rootPath = RootPath;
                            serverPluginPath = Path.Combine(rootPath, serverPluginPath);
                            if (Log.IsInfoEnabled) Log.Info("Using mapped relative path for server plugin dir " + serverPluginPath);
                        }

                        string pluginDirPattern = string.Empty;
                        // The regional pattern is chosen when the name starts with Regional,
                        // ValidationProfile or PdfValidationProfile, or ends with
                        // validationreport.xsl, document-matrix.xsl, Report Template.xml or
                        // -regional.xsl; the negated AND chain is the OR of these tests.
                        if (!(!fileName.StartsWith("Regional", StringComparison.InvariantCultureIgnoreCase)
                         && !fileName.StartsWith("ValidationProfile", StringComparison.InvariantCultureIgnoreCase)
                         && !fileName.StartsWith("PdfValidationProfile", StringComparison.InvariantCultureIgnoreCase)
                         && !fileName.EndsWith("validationreport.xsl", StringComparison.InvariantCultureIgnoreCase)
                         && !fileName.EndsWith("document-matrix.xsl", StringComparison.InvariantCultureIgnoreCase)
                         && !fileName.EndsWith("Report Template.xml", StringComparison.InvariantCultureIgnoreCase))
                           || fileName.EndsWith("-regional.xsl", StringComparison.InvariantCultureIgnoreCase))
                        {
                            pluginDirPattern = this.RegionalDirPattern;
                        }
                        else if (fileName.StartsWith("IchMetadata", StringComparison.InvariantCultureIgnoreCase) ||
                            fileName.StartsWith("IchEAEU100Metadata", StringComparison.InvariantCultureIgnoreCase))
                        {
                            pluginDirPattern = this.IchDirPattern;
                        }
                        else if (fileName.StartsWith("JobQueueOptions", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Job queue requests return early: the merged document is rebuilt on
                            // every call, and only the individual file paths inside
                            // GetJobQueueOptions are cached.
                            metaDataXml = GetJobQueueOptions(fileName, serverPluginPath);
                            return metaDataXml;
                        }
                        else if (fileName.StartsWith("FdrdMetadataMap", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Example: FdrdMetadataMap_ICH3.xml yields region "ich" and the ICH
                            // pattern, while FdrdMetadataMap_EU2.xml yields "eu" and the regional
                            // pattern; a name that doesn't match leaves the pattern empty.
                            string pattern = @"^FdrdMetadataMap_(?<region>[a-zA-Z]+)\d+.xml$";
                            Match m = Regex.Match(fileName, pattern);

                            if (m.Success)
                            {
                                string region = m.Groups["region"].Value.ToLower();
                                if (region == "ich")
                                {
                                    pluginDirPattern = this.IchDirPattern;
                                }
                                else
                                {
                                    pluginDirPattern = this.RegionalDirPattern;
                                }
                            }
                        }

                        // Default lookup in the Templates subfolder, made with both flags cleared;
                        // the branches below overwrite it for specific name shapes, so this result
                        // stands only when none of them applies.
                        templateFilePath = GetTemplateFilePath(serverPluginPath, pluginDirPattern, this.PackageNestedDir, "Templates", fileName);

                        //adding condition for validation profile files : Templates is common folder so adding a condition 
                        //to read the files from Validation profile folder
                        if (fileName.StartsWith("ValidationProfile", StringComparison.InvariantCultureIgnoreCase) ||     //EAEU cant use the existing naming convention
                            fileName.StartsWith("PdfValidationProfile", StringComparison.InvariantCultureIgnoreCase))   // EAEU PDF validation
                        {
                            // Validation profiles use the same plugin directories as the Templates
                            // lookup but their own ValidationProfile subfolder.
                            templateFilePath = GetTemplateFilePath(serverPluginPath, pluginDirPattern, this.PackageNestedDir, "ValidationProfile", fileName);
                        }
                        else if (fileName.EndsWith("Report Template.xml", StringComparison.InvariantCultureIgnoreCase)
                                || fileName.EndsWith("validationreport.xsl", StringComparison.InvariantCultureIgnoreCase)
                                || fileName.EndsWith("document-matrix.xsl", StringComparison.InvariantCultureIgnoreCase)
                                || fileName.EndsWith("warnings.xml", StringComparison.InvariantCultureIgnoreCase)
                                )
                        {
                            // These two name families are resolved under the ValidationReport
                            // folder beside the application's own assembly rather than in a plugin
                            // package.
                            if (fileName.StartsWith("Common Leaf Validation", StringComparison.InvariantCultureIgnoreCase) || fileName.StartsWith("sectionvalidation", StringComparison.InvariantCultureIgnoreCase))
                            {
                                templateFilePath = GetTemplateFilePathSection(ApplicationFolderRootPath, "ValidationReport", fileName);
                            }
                            else
                            {
                                // Checklist templates and the document matrix are found by plain
                                // file name across plugin directories; other report names go
                                // through report mode, where the name carries a system and a
                                // version.
                                if (fileName.EndsWith("Checklist Report Template.xml", StringComparison.InvariantCultureIgnoreCase)
                                    || fileName.EndsWith("document-matrix.xsl", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    templateFilePath = GetTemplateFilePath(serverPluginPath, pluginDirPattern, this.PackageNestedDir, "ValidationReport", fileName);
                                }
                                else
                                {
                                    // Example: for "ABC 2.1, Summary Report Template.xml", report
                                    // mode asks the object generator for system ABC, version 2.1,
                                    // and looks for Summary Report Template.xml in
                                    // ValidationReport beside that configuration file.
                                    _isReport = true;
                                    templateFilePath = GetTemplateFilePath(serverPluginPath, pluginDirPattern, this.PackageNestedDir, "ValidationReport", fileName);

                                }
                            }
                        }
                        else if (fileName.StartsWith("SectionValidationProfile", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Section-level profiles also come from the application folder, under
                            // ValidationProfile.
                            templateFilePath = GetTemplateFilePathSection(ApplicationFolderRootPath, "ValidationProfile", fileName);
                        }
                        else if (fileName.EndsWith("-regional.xsl", StringComparison.InvariantCultureIgnoreCase))
                        {
                            _isReport = true;
                            // Names ending in -regional.xsl are also resolved in report mode, so
                            // they too must carry "system version, file", and are looked up under
                            // util\style beside the system's configuration file.
                            templateFilePath = GetTemplateFilePath(serverPluginPath, pluginDirPattern, this.PackageNestedDir, "util\\style", fileName);

                        }
                        else if (fileName.StartsWith("IchMetadata;", StringComparison.InvariantCultureIgnoreCase) && fileName.EndsWith(";Valdation", StringComparison.InvariantCultureIgnoreCase))
                        {
                            _isReport = true;
                            _isFindIchPackage = true;
                            // Example: "IchMetadata;ICH 3.2,Foo.xml;Valdation" passes "ICH
                            // 3.2,Foo.xml" on, which leads to GetIchConfiguration("3.2") and
                            // Foo.xml under Templates beside that configuration.
                            string[] arrayfileName = fileName.Split(';');
                            templateFilePath = GetTemplateFilePath(serverPluginPath, pluginDirPattern, this.PackageNestedDir, "Templates", arrayfileName[1]);
                        }


                        // Only found paths are cached, so a miss is searched again on the next
                        // request; with an empty path the Load below fails and the catch logs and
                        // rethrows.
                        if (!string.IsNullOrEmpty(templateFilePath))
                        {
                            this.cache.Set(fileName, templateFilePath, new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable });
                        }
                    }
                    else
                    {
                        // A cache hit skips all name routing and flag setting, because the stored
                        // value is already the full path.
                        templateFilePath = this.cache.Get(fileName).ToString();
                    }

                    metaDataXml.Load(templateFilePath);
                    return metaDataXml;
                }
                catch (Exception ex)
                {
                    // Failures are logged with the requested name and then rethrown unchanged, so
                    // callers see the original exception.
                    Log.Info("Exception occurred when loading template: " + fileName);
                    Log.Fatal(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// fileName is split on ';': the first segment keys the common base template, and each
        /// later segment names a regional file whose data elements are merged in, for example
        /// "JobQueueOptions;JobQueueOptions_ICH1.xml;JobQueueOptions_EU2a.xml".
        /// </summary>
        private XmlDocument GetJobQueueOptions(string fileName, string serverPluginPath)
        {
            using (LogTimerFactory.XMLProcessTimer(Log, "GetJobQueueOptions"))
            {
                XmlDocument metaDataXml = new XmlDocument();

                String[] metaOptions = fileName.Split(';');
                string baseFileName = metaOptions[0];
                // The base path is cached under the first segment alone; because
                // GetMetadataOptions checks the cache with the whole name first, a later request
                // of exactly that segment loads this file directly, without any merge.
                if (!this.cache.Contains(baseFileName))
                {
                    string commonTemplateDir = Path.Combine(RootPath, CommonTemplateDir);
                    string baseTemplatePath = Path.Combine(commonTemplateDir, "Templates", "JobQueueOptions.xml");
                    if (File.Exists(baseTemplatePath))
                    {
                        this.cache.Set(baseFileName, baseTemplatePath, new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable });
                    }
                    else
                    {
                        Log.Error("Unable to find " + baseTemplatePath);
                    }
                }
                XDocument jobQueueOptions;
                //Load base onto XML document
                if (this.cache.Contains(baseFileName))
                {
                    jobQueueOptions = XDocument.Load(this.cache.Get(baseFileName).ToString());
                }
                else
                {
                    //If null, load in base string item onto new XML document
                    string baseData = "<JobQueueOptions><default option=\"&lt;Built in&gt;\" /></JobQueueOptions>";
                    // Fallback when the common template is missing: a root holding a single
                    // default element whose option attribute reads "<Built in>" once the entities
                    // are parsed.
                    jobQueueOptions = XDocument.Parse(baseData);
                }

                //Load region's options - 1 at a time
                string pattern = @"^JobQueueOptions_(?<region>[a-zA-Z]+)\d+\w*.xml$";
                // Declared outside the loop, so a name that fails the regex reuses the pattern
                // from the previous matching name; a name is skipped only while no earlier name
                // has matched.
                string pluginDirPattern = string.Empty;

                XName xPathDataElement = (XName)"data";
                foreach (string fName in metaOptions.Skip(1))
                {
                    if (!this.cache.Contains(fName))
                    {
                        Match m = Regex.Match(fName, pattern);

                        if (m.Success)
                        {
                            string region = m.Groups["region"].Value.ToLower();
                            // Region letters pick the pattern: "ich" and "elneren" have their own
                            // settings, and any other letters fall to the regional pattern.
                            switch (region)
                            {
                                case "ich":
                                    pluginDirPattern = IchDirPattern;
                                    break;
                                case "elneren":
                                    pluginDirPattern = ElnerenDirPattern;
                                    break;
                                default:
                                    pluginDirPattern = RegionalDirPattern;
                                    break;
                            }
                        }

                        if (string.IsNullOrEmpty(pluginDirPattern))
                            continue;

                        string PluginDirNestedDir = this.PackageNestedDir;
                        string templatePath = GetTemplateFilePath(serverPluginPath, pluginDirPattern, PluginDirNestedDir, "Templates", fName);
                        if (string.IsNullOrEmpty(templatePath))
                            continue;

                        // A missing file is only logged, so that region contributes nothing to the
                        // merge.
                        if (File.Exists(templatePath))
                        {
                            this.cache.Set(fName, templatePath, new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable });
                        }
                        else
                        {
                            Log.Error("Unable to find " + templatePath);

                        }
                    }

                    // Each cached file, whether found just now or on an earlier call, contributes
                    // only the data elements directly under its root; its other content is
                    // ignored.
                    if (this.cache.Contains(fName))
                    {
                        //Grab data element of file name and append onto XML doc
                        XDocument newData = XDocument.Load(this.cache.Get(fName).ToString());
                        jobQueueOptions.Root.Add(newData.Root.Elements(xPathDataElement));
                    }

                }
                string xPathQuery = "//JobQueueOptions/default|//JobQueueOptions/data";
                // Candidates are the default and data elements under the JobQueueOptions root, in
                // document order: base content first, then each regional file in request order.
                var candidates = jobQueueOptions.Root.XPathSelectElements(xPathQuery).ToList();
                // Keeps each default element and each data element lacking name or option, and
                // drops a data element when an earlier candidate has the same name and option, so
                // the first occurrence wins; ReplaceAll also discards any other root content.
                // Example: base data A/x plus regional A/x and A/y leaves A/x once and A/y.
                jobQueueOptions.Root.ReplaceAll(candidates.Where((e, i) => e.Name != xPathDataElement || e.Attribute("name") == null || e.Attribute("option") == null
                    || !candidates.Take(i).Any(p => (string)p.Attribute("name") == e.Attribute("name").Value && (string)p.Attribute("option") == e.Attribute("option").Value)).ToList());
                // The document goes through a string so that this path returns an XmlDocument like
                // the others.
                metaDataXml.LoadXml(jobQueueOptions.ToString());
                return metaDataXml;
            }
        }
        /// <summary>
        /// Returns a full path, or an empty string when nothing is found. Directory.GetDirectories
        /// runs in both modes, so serverPluginPath must be an existing directory even for
        /// report-mode lookups, which never use the directories it returns.
        /// </summary>
        private string GetTemplateFilePath(string serverPluginPath, string pluginDirPattern
            , string PluginDirNestedDir, string templatePath, string fileName)
        {
            string[] pluginDirs = Directory.GetDirectories(serverPluginPath, pluginDirPattern, SearchOption.TopDirectoryOnly);
            string templateFilePath = string.Empty;

            if (_isReport)
            {
                string[] arrayfileName = fileName.Split(',');
                // Report mode needs a comma in the name and a space in the part before it;
                // otherwise index 1 is out of range and an exception reaches the caller's catch.
                string[] arraySystemNameVersion = arrayfileName[0]?.Split(' ');
                System.Configuration.Configuration objconfig = null;
                if (_isFindIchPackage)
                {
                    objconfig = ObjectGeneratorInstance.GetIchConfiguration(arraySystemNameVersion[1].ToString().Trim());
                }
                else
                {
                    objconfig = ObjectGeneratorInstance.GetConfiguration(arraySystemNameVersion[0].ToString().Trim(), arraySystemNameVersion[1].ToString().Trim());
                }
                // The template folder is taken relative to the directory that holds the returned
                // configuration file.
                string dirpath = Path.GetDirectoryName(objconfig.FilePath);
                if (!string.IsNullOrEmpty(dirpath))
                {
                    var tempfilepath = Path.GetFullPath(Path.Combine(dirpath, templatePath, arrayfileName[1].ToString().Trim()));
                    // GetFullPath collapses segments such as "..", and the prefix test with a
                    // trailing separator then accepts only files inside the template folder; for
                    // example "..\x.xml" resolves beside that folder and is rejected.
                    if (tempfilepath.StartsWith(Path.GetFullPath(Path.Combine(dirpath, templatePath)) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) && File.Exists(tempfilepath))
                    {
                        templateFilePath = tempfilepath;
                    }
                }

            }
            else
            {
                // Plugin directories are probed in parallel, and a hit stops later directories
                // from being started; when more than one directory holds the file, any of them may
                // be the one returned.
                Parallel.ForEach(pluginDirs, (dir, state) =>
                {
                    // An empty nested-dir setting means templates sit directly inside each plugin
                    // directory.
                    string pluginDir = string.IsNullOrEmpty(PluginDirNestedDir) ? dir : Path.Combine(dir, PluginDirNestedDir);

                    string baseDir = Path.GetFullPath(Path.Combine(pluginDir, templatePath)) + Path.DirectorySeparatorChar;
                    string filePath = Path.GetFullPath(Path.Combine(pluginDir, templatePath, fileName));
                    // The same containment rule as report mode applies: the resolved file must
                    // stay under baseDir.
                    if (filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && File.Exists(filePath))
                    {
                        templateFilePath = filePath;
                        state.Break();
                    }
                });
            }
            return templateFilePath;
        }
        private string GetTemplateFilePathSection(string rootPath, string templatePath, string fileName)
        {
            string templateFilePath = string.Empty;

            if (!string.IsNullOrEmpty(rootPath))
            {
                // Example: "file:\C:\app" has its first backslash at index 5, so the text from
                // index 6 on, "C:\app", is kept; with no backslash, IndexOf gives -1, the start
                // index becomes 0 and the string is unchanged.
                if (rootPath.StartsWith("file", StringComparison.InvariantCultureIgnoreCase))
                {
                    int startindex = rootPath.IndexOf('\\') + 1;     // chr(92) is "\"
                    int length = rootPath.Length - (startindex);
                    rootPath = rootPath.Substring(startindex, length);
                }
                string filePath = Path.GetFullPath(Path.Combine(rootPath, templatePath, fileName));
                if (filePath.StartsWith(Path.GetFullPath(Path.Combine(rootPath, templatePath)) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) && File.Exists(filePath))
                {
                    templateFilePath = filePath;
                }
            }
            return templateFilePath;
        }


        #region  Setting

        /// <summary>
        /// Uses ApiPlugins:PluginPath when that section exists, otherwise the process base
        /// directory; a relative value is anchored at contentRoot. It serves as the base for a
        /// relative PackagePath and for CommonTemplateDir.
        /// </summary>
        private string RootPath
        {
            get
            {
                // Check new config section first and then the old one
                string rootPath = Configuration.Contains("ApiPlugins")
                    ? Configuration["ApiPlugins:PluginPath"]
                    : AppDomain.CurrentDomain.BaseDirectory;

                if (!Path.IsPathRooted(rootPath))
                {
                    rootPath = Path.Combine(Configuration["contentRoot"], rootPath);
                }
                return rootPath;
            }
        }

        /// <summary>
        /// Folder of the executing assembly; section validation files are read from here.
        /// </summary>
        private string ApplicationFolderRootPath
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// A populated ValAppSetting takes precedence over Configuration entirely; if it lacks
        /// ValApiPlugin the result is empty rather than falling back to Configuration.
        /// </summary>
        private string PackagePath
        {
            get
            {
                string pluginPackagePath = string.Empty;

                //Testing Condition: Getting value from new app setting as per new plugin design
                if (ValAppSetting != null && ValAppSetting.AppSettingSection != null)
                {
                    pluginPackagePath = ValAppSetting.Contains("ValApiPlugin")
                        ? ValAppSetting.GetValue("ValApiPlugin:Packages:PackagePath")
                        : string.Empty;
                }
                else
                {
                    // Check new config section first and then the old one
                    pluginPackagePath = Configuration.Contains("ApiPlugins")
                        ? Configuration["ApiPlugins:Packages:PackagePath"]
                        : Configuration["PackagePath"];
                }


                return pluginPackagePath;
            }
        }

        /// <summary>
        /// Same precedence as PackagePath; an empty result makes GetTemplateFilePath search the
        /// plugin directory itself.
        /// </summary>
        private string PackageNestedDir
        {
            get
            {
                string pluginPackageNestedDir = string.Empty;

                if (ValAppSetting != null && ValAppSetting.AppSettingSection != null)
                {
                    pluginPackageNestedDir = ValAppSetting.Contains("ValApiPlugin")
                        ? ValAppSetting.GetValue("ValApiPlugin:Packages:NestedDir")
                        : string.Empty;
                }
                else
                {
                    // Check new config section first and then the old one
                    pluginPackageNestedDir = Configuration.Contains("ApiPlugins")
                        ? Configuration["ApiPlugins:Packages:NestedDir"]
                        : Configuration["NestedDir"];
                }
                return pluginPackageNestedDir;
            }
        }

        /// <summary>
        /// Same precedence as PackagePath, but the ValAppSetting key is ValDirPattern, not
        /// RegionalDirPattern.
        /// </summary>
        private string RegionalDirPattern
        {
            get
            {
                string pluginPackageRegionalDirPattern = string.Empty;

                if (ValAppSetting != null && ValAppSetting.AppSettingSection != null)
                {
                    pluginPackageRegionalDirPattern = ValAppSetting.Contains("ValApiPlugin")
                        ? ValAppSetting.GetValue("ValApiPlugin:Packages:ValDirPattern")
                        : string.Empty;
                }
                else
                {
                    // Check new config section first and then the old one
                    pluginPackageRegionalDirPattern = Configuration.Contains("ApiPlugins")
                        ? Configuration["ApiPlugins:Packages:RegionalDirPattern"]
                        : Configuration["RegionalDirPattern"];
                }

                return pluginPackageRegionalDirPattern;
            }
        }

        /// <summary>
        /// Read only from Configuration, unlike the package settings above, so ValAppSetting has no
        /// effect on it.
        /// </summary>
        private string IchDirPattern
        {
            get
            {
                // Check new config section first and then the old one
                return Configuration.Contains("ApiPlugins")
                    ? Configuration["ApiPlugins:Packages:IchDirPattern"]
                    : Configuration["IchDirPattern"];
            }
        }

        private string ElnerenDirPattern
        {
            get
            {
                // Check new config section first and then the old one
                return Configuration.Contains("ApiPlugins")
                    ? Configuration["ApiPlugins:Packages:ElnerenDirPattern"]
                    : Configuration["ElnerenDirPattern"];
            }
        }

        /// <summary>
        /// Empty when there is no eCTD section, in which case Path.Combine leaves the common
        /// template directory equal to RootPath.
        /// </summary>
        private string CommonTemplateDir
        {
            get
            {
                return Configuration.Contains("eCTD")
                    ? Configuration["eCTD:CommonTemplateDir"]
                    : "";
            }
        }
        #endregion
    }
}
