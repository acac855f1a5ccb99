/*
 * Builds validation reports for jobs. It fills XML report templates with the job's process-log
 * entries, then turns the result into HTML, uploads it to the document store, or writes checklist,
 * document-matrix and warnings files. Log entries are grouped in _processLogDic under a key cut
 * from each entry's Format. Each validator in a template is then resolved in one of two ways: by
 * looking that key up, or by calling a method found by reflection on CallMethodHandler.
 * GenerateReport (or GenerateChecklistReport) must run first, because it loads the job options,
 * the region resources and the category map that BuildReport and the summary builders read from
 * fields. Templates and stylesheets come from the region/DTD configuration folder, the metadata
 * repository and a cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Configuration;
using System.Resources;

using Newtonsoft.Json;

using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Logic.ValidationEngine;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Validation.Core.Interface;
using VELTATIA.TRS.Validation.Core.Interface.Enum;
using VELTATIA.TRS.Validation.Core.Interface.Utility;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.Validation.Core.Base
{
    public class ReportJob : IReportJob
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Groups process-log entries by the key cut from each Format (see GenerateReport);
        /// validators and the warnings builder look entries up by that key. GenerateReport,
        /// GenerateChecklistReport and GetProcessLogWarningList fill it and this class never clears
        /// it, so one instance keeps collecting entries across calls.
        /// </summary>
        private readonly IDictionary<string, List<IProcessLog>> _processLogDic;

        /// <summary>
        /// Holds entries whose ID is above zero, by ID, so an entry whose first argument is
        /// "processlog" can point, through its second argument, to another entry and use that
        /// entry's text.
        /// </summary>
        private readonly IDictionary<long, IProcessLog> _processLogIdDic;

        /// <summary>
        /// Maps a category description to the distinct validator keys beneath it, built by
        /// LoadCategories from the chosen template; CheckBuiltIn uses it to keep entries already
        /// covered by a rule out of the built-in list.
        /// </summary>
        private IDictionary<string, List<string>> _dicOptions;

        [Dependency]
        public Lazy<IUserService> UserService { get; set; }


        /// <summary>
        /// Options of the current job, set by GenerateReport or GenerateChecklistReport; the
        /// template, option and summary methods read it and need one of those calls first.
        /// </summary>
        public IJobOptions _jobOptions;       
        

        /// <summary>
        /// Caches, per dependingOption name, whether the job's ValidateDataset has that key; used
        /// only when no saved profile was loaded.
        /// </summary>
        private Dictionary<string, bool> _optionList = new Dictionary<string, bool>();

        /// <summary>
        /// Maps an option name to its ';'-separated list of rule ids taken from ValidateDataset,
        /// used with a saved profile; reset at each validation group that has child validations.
        /// </summary>
        private Dictionary<string,string> _optionListProfile = new Dictionary<string, string>();

        /// <summary>
        /// Placeholders in order: checked, skipped, error, warning, information and internal
        /// counts. BuildSummary overwrites this field with the formatted or status text.
        /// </summary>
        private string _valResult = "Checked ({0}): Skipped({1})| Error ({2}); Warning ({3}); Information ({4}); Internal Error(s) ({5})";

        private string _valResultSection = "Error ({0}); Warning ({1}); Information ({2}); Internal Error(s) ({3})";

        /// <summary>
        /// Repository template name: region, DTD version, then the file name, e.g. "eu 3.0, P -
        /// Report Template.xml".
        /// </summary>
        private string _fileName = "{0} {1}, {2}";

        private JobQueueStatus _jobStatus = JobQueueStatus.Wait;

        private JobQueueType _jobQueueType;

        /// <summary>
        /// Process-log keys that, in a failed job, still let the template rules run, with every
        /// non-failing result marked Skipped (see BuildReport).
        /// </summary>
        private List<string> LogMessageExcept = new List<string>() { "SchemaVersion","Backbone.NotExist","Regional.Backbone.Multiple" };

        private System.Collections.Hashtable _resourceCollection;

        /// <summary>
        /// Id of the rule being evaluated, with dots turned into dashes, e.g. "1.2.3" becomes
        /// "1-2-3"; GetValue matches it against profile rule lists.
        /// </summary>
        private string _idValidation;

        /// <summary>
        /// True when GetReportTemplateXml loaded a saved profile; it switches IsValidated from
        /// plain option presence to per-rule lists.
        /// </summary>
        private bool _validationProfile;
        
        /// <summary>
        /// Numbers "Recommended" rules as rec-1, rec-2 and so on, in the order IsValidated meets
        /// them.
        /// </summary>
        private int _idRecommand = 0;
        private string _nameRec = "rec-{0}";
        /// <summary>
        /// False when the job names a profile id that cannot be loaded. In that case the first
        /// template file found is used, and a completed job gets only built-in messages and the
        /// failure text in its summary.
        /// </summary>
        private bool _existCustom = true;

        /// <summary>
        /// Set by BuildReport for a failed job with an excepted key and never reset, so later
        /// reports built by this instance also mark non-failing results Skipped.
        /// </summary>
        private bool skipFailRule = false;
        
        private ResourceManager _logResourceManager;
        
        private object _caller = null;

        /// <summary>
        /// 
        /// </summary>
        /// <value>The log resource manager.</value>
        public ResourceManager LogResourceManager
        {
            get
            {
                // Loaded on first use and kept for the instance; the resource base name inside the
                // assembly is fixed.
                if (_logResourceManager == null)
                {
                    Assembly assembly = Assembly.Load("VELTATIA.TRS.Common.Win.Resource");
                    if (assembly != null)
                    {
                        _logResourceManager = new ResourceManager("VELTATIA.TRS.Common.Win.Resource.eCTDXPressLogMessage", assembly);
                    }
                }
                return _logResourceManager;
            }
        }

        /// <summary>
        /// Counters filled by BuildReport and BuildReportBuiltIn and read by the summaries; only
        /// PreviewReport resets them.
        /// </summary>
        private int _countChecked;
        private int _countSkipped;
        private int _countError;
        private int _countWarn;
        private int _countInfor;
        private int _countInternal;

        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        public virtual IConfigurationSettings Setting { get; set; }
        public virtual IReportConfig ReportConfiguration { get; set; }
        public IXmlSubmission CompiledSubmission { get; set; }

        private IObjectGenerator _objectGenerator;

        public Type CallMethodHandler { get; set; }
        protected object CallerInstance
        {
            get
            {
                // Created once, from the handler type's parameterless constructor; setting
                // CallMethodHandler later does not replace an instance already made.
                if (_caller == null && CallMethodHandler != null)
                {
                    _caller = Activator.CreateInstance(CallMethodHandler);
                }
                return _caller;
            }
        }

        [Dependency]
        public Lazy<MetaDataDependency> MetaDataService { get; set; }

        public IXmlMetadataRepository GetXmlMetadataRepository()
        {
            return MetaDataService.Value.GetXmlMetadataRepository.Value;
        }

        public ICacheFactory CacheFactory()
        {
            return MetaDataService.Value.GetCacheFactory.Value;
        }

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }
        public IObjectGenerator ObjectGeneratorInstance
        {
            get
            {
                // Built once from the injected factory and reused for the life of this object;
                // BuildSummary calls the factory directly instead.
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        [Dependency]
        public Lazy<IProcessLog> ProcessLogService { get; set; }

        [Dependency]
        public Func<IDirectory> CreateDirectory { get; set; }

        [Dependency]
        public Func<string, IDirectoryPath> CreateDmsDirectoryPath { get; set; }

        [Dependency]
        public Lazy<IReportHelper> ReportHelper { get; set; }

        [Dependency]
        public Func<JobQueueManagerDlgLogic> CreateJobQueueManagerLogic { get; set; }

        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<ILogManager> GetLogManager { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.ValidationEngine.Profile> ProfileFunc { get; set; }

       
        /// <summary>
        /// Unity picks this constructor and sets the [Dependency] properties after it runs, so none
        /// of them can be used here.
        /// </summary>
        [InjectionConstructor]
        public ReportJob()
        {            
            _processLogDic = new Dictionary<string, List<IProcessLog>>();
            _processLogIdDic = new Dictionary<long, IProcessLog>();
        }        
      
        /// <summary>
        /// Gets the report template XML.
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument GetReportTemplateXml()
        {
            var xmlReportTemplate = new XmlDocument();
            string regionName = _jobOptions.Region?.ToLower();
            string builtInProfileName = _jobOptions?.ProfileXmlId;
            // Without a profile XML id no template can be chosen, and GenerateReport then returns
            // null for the whole report.
            if(builtInProfileName == null)
            {
                return null;
            }
                
            // Both flags are reset on each call; by default the job's built-in profile name is
            // used and named templates are looked for.
            _validationProfile = false;
            _existCustom = true;
            // A profile id other than "0" names a saved profile. If it loads, its region and base
            // profile name replace the job's. If not, _existCustom stays false and later steps
            // take the first template file found.
            if (_jobOptions?.ProfileId != "0")
            {
                // Int64.Parse throws for a non-numeric id, and the exception reaches the caller.
                long profileId = Int64.Parse(_jobOptions?.ProfileId);
                IProfile profile = ProfileFunc().GetProfile(profileId);
                _existCustom = false;
                if (profile != null)
                {
                    regionName = profile.Region;
                    builtInProfileName = profile.BaseProfileName;
                    _validationProfile = true;
                    _existCustom = true;
                }
            }

            // With no region set, the first ValidateDataset key supplies it: the text before its
            // first '-', so a key "eu-abc" gives "eu".
            if (string.IsNullOrEmpty(regionName))
            {
                var dicOptions = _jobOptions.ValidateDataset;
                foreach (DictionaryEntry item in dicOptions)
                {
                    // Only the first entry is read; an empty dataset leaves the region empty and
                    // the method returns an empty document.
                    regionName = item.Key?.ToString()?.Split('-').FirstOrDefault();
                    break;
                }
            }

            if (!string.IsNullOrEmpty(regionName))
            {
                // Walks the region's valid DTD versions until one is chosen; the found flag ends
                // the outer loop after the version that set it.
                IList<string> dtdVers = ObjectGeneratorInstance.GetDtdInfosValid(regionName);
                string dtdVersion = string.Empty;
                bool found = false;

                var customVersion = _jobOptions?.RegionalDtdVersion;
                foreach (string dtdVer in dtdVers)
                {
                    // Without a loadable custom profile, the first non-empty version is taken at
                    // once, without looking at profiles.
                    if (!_existCustom && !string.IsNullOrEmpty(dtdVer))
                    {
                        dtdVersion = dtdVer;
                        found = true;
                    }
                    else
                    {
                        IProfile header = ObjectGeneratorInstance.ResolveValidationProfile(regionName, dtdVer);
                        if (header == null)
                        {
                            continue;
                        }
                        // Every profile document of this region and version is loaded into a fresh
                        // instance, so that its name can be compared.
                        var profiles = header.GetProfileXmlDocuments(regionName, dtdVer);

                        foreach (XmlDocument document in profiles)
                        {
                            IProfile profile = header.CreateProfileInstance();
                            profile.LoadXmlProfile(document, true);

                            // A version is taken only when it equals the job's RegionalDtdVersion
                            // and holds a profile with the wanted name.
                            if (profile.Name == builtInProfileName && dtdVer == customVersion)
                            {
                                dtdVersion = dtdVer;
                                found = true;
                                break;
                            }

                            // The name "<None>" asks for the region's default profile for the
                            // job's version; the name of the loaded default then becomes the
                            // template name.
                            if (builtInProfileName == "<None>" && dtdVer == customVersion)
                            {
                                // Find default profile
                                string defaultProfileName = header.GetDefaultXmlProfileName(regionName, dtdVer);
                                XmlDocument defaultProfile = header.GetProfileXmlDocument(defaultProfileName);
                                profile.LoadXmlProfile(defaultProfile, true);
                                dtdVersion = dtdVer;
                                builtInProfileName = profile.Name;
                                found = true;
                                break;
                            }
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                // If no version matched, the job's own DTD version is used as is.
                if (string.IsNullOrEmpty(dtdVersion))
                    dtdVersion = customVersion;

                // GetXmlDoc returns an empty document (no root) when no template file matched;
                // GetXmlDocAllDtd then searches every DTD version of the region.
                xmlReportTemplate = GetXmlDoc(regionName, dtdVersion, builtInProfileName);
                // Try load all dtd
                if (xmlReportTemplate != null && xmlReportTemplate.DocumentElement == null)
                {
                    // Load all dtd
                    xmlReportTemplate = GetXmlDocAllDtd(regionName, builtInProfileName);
                }
            }

            // Stays an empty document when no region could be found.
            return xmlReportTemplate;
        }

        public virtual XmlDocument GetXmlDoc(string region, string version, string builtInProfileName)
        {
            var xmlReportTemplate = new XmlDocument();
            var reportNames = GetReportNames(region, version);
            // The wanted file is "<profile> - Report Template.xml"; when _existCustom is false,
            // the first .xml file in the folder is taken whatever its name.
            builtInProfileName = builtInProfileName + " - Report Template.xml";
            foreach (var reportName in reportNames)
            {
                if (reportName.EndsWith(".xml"))
                {
                    var file = Path.GetFileName(reportName);
                    if (!_existCustom && !string.IsNullOrEmpty(file))
                    {
                        // The folder only supplies file names; the document itself comes from the
                        // repository, under the "region version, file" name.
                        file = string.Format(_fileName, region, version, file);
                        xmlReportTemplate = GetReportDocument(file, true);
                        break;
                    }
                    else if (file == builtInProfileName)
                    {
                        file = string.Format(_fileName, region, version, file);
                        xmlReportTemplate = GetReportDocument(file, true);
                        break;
                    }
                }
            }
            // Stays an empty document when no file matches or the folder could not be listed.
            return xmlReportTemplate;
        }

        public virtual XmlDocument GetXmlDocAllDtd(string region, string builtInProfileName)
        {
            var xmlReportTemplate = new XmlDocument();
            // Unlike GetReportTemplateXml, this uses every DTD version of the region, not only the
            // valid ones.
            IList<string> dtdVers = ObjectGeneratorInstance.GetDtdInfos(region);
            var dtdVersion = string.Empty;
            foreach (string dtd in dtdVers)
            {
                IProfile header = ObjectGeneratorInstance.ResolveValidationProfile(region, dtd);
                if (header == null)
                {
                    continue;
                }
                var profiles = header.GetProfileXmlDocuments(region, dtd);

                foreach (XmlDocument document in profiles)
                {
                    IProfile profile = header.CreateProfileInstance();
                    profile.LoadXmlProfile(document, true);
                    // The break only leaves this version's profiles, so the last version holding
                    // the named profile wins.
                    if (profile.Name == builtInProfileName)
                    {
                        dtdVersion = dtd;
                        break;
                    }
                }
            }

            // No versions at all gives an empty document; otherwise the last listed version is the
            // fallback.
            if (!dtdVers.Any())
                return xmlReportTemplate;

            if (string.IsNullOrEmpty(dtdVersion))
                dtdVersion = dtdVers[dtdVers.Count - 1];

            xmlReportTemplate = GetXmlDoc(region, dtdVersion, builtInProfileName);
            return xmlReportTemplate;
        }

        /// <summary>
        /// Gets the report template XML.
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument GetReportTemplateXmlSection()
        {
            var xmlReportTemplate = new XmlDocument();
            // Section templates sit in the ValidationReport folder beside this assembly and are
            // fetched by plain file name, with no region or version prefix.
            var reportNames = GetReportNames();
            foreach (var reportName in reportNames)
            {
                if (reportName.EndsWith(".xml"))
                {
                    var file = Path.GetFileName(reportName);
                    var fileMatch = _jobOptions?.ProfileXmlId + " - Report Template.xml";
                    if (file == fileMatch)
                    {
                        // Section validation never uses saved-profile rule lists.
                        _validationProfile = false;
                        xmlReportTemplate = GetReportDocument(file, true);
                        break;
                    }
                }
            }

            return xmlReportTemplate;
        }

        /// <summary>
        /// Gets the report template XSL.
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument GetReportTemplateXsl(string regionName, string dtdVersion)
        {
            var xslReportTemplate = new XmlDocument();
            var reportNames = GetReportNames(regionName, dtdVersion);
            foreach (var reportName in reportNames)
            {
                if (reportName.EndsWith(".xsl"))
                {
                    var file = Path.GetFileName(reportName);
                    // The first .xsl whose name starts with "validationreport" is fetched under
                    // its region/version name; if none matches, an empty document is returned.
                    if (file.StartsWith("validationreport"))
                    {
                        file = string.Format(_fileName, regionName, dtdVersion, file);
                        xslReportTemplate = GetReportDocument(file, false);
                        break;
                    }
                }
            }

            return xslReportTemplate;
        }

        public virtual XmlDocument GetReportTemplateXsl()
        {
            var xslReportTemplate = new XmlDocument();
            var reportNames = GetReportNames();
            foreach (var reportName in reportNames)
            {
                if (reportName.EndsWith(".xsl"))
                {
                    var file = Path.GetFileName(reportName);
                    // Section-validation stylesheets start with "sectionvalidation" and are
                    // fetched by plain file name.
                    if (file.StartsWith("sectionvalidation"))
                    {
                        xslReportTemplate = GetReportDocument(file, false);
                        break;
                    }
                }
            }

            return xslReportTemplate;
        }

        public virtual string[] GetReportNames(string regionName, string dtdVersion)
        {
            try
            {
                // Report templates live in a ValidationReport folder next to the region/DTD
                // configuration file. Any failure, such as a missing folder, is logged and gives
                // no names, so callers fall back to empty documents.
                var config = ObjectGeneratorInstance.GetConfiguration(regionName, dtdVersion);
                string dataPath = System.IO.Path.GetDirectoryName(config.FilePath);
                var newPath = Path.Combine(dataPath, "ValidationReport");
                return Directory.GetFiles(newPath);
            }
            catch (Exception exception)
            {
                Log.Error("GetReportNames for region: " + regionName + ", dtd: " + dtdVersion, exception);
                return new string[0];
            }
        }

        protected virtual string[] GetReportNames()
        {
            var reportPath = string.Empty;
            try
            {
                // The assembly's local path (its CodeBase URI does not parse on every platform); the
                // round trip through Uri and unescaping gives the same local path back.
                string dataPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var newPath = Path.Combine(dataPath, "ValidationReport");
                var myUri = new Uri(newPath);
                reportPath = myUri.AbsolutePath;
                reportPath = Uri.UnescapeDataString(reportPath);
                return Directory.GetFiles(reportPath);
            }
            catch (Exception exception)
            {
                Log.Error("GetReportNames", exception);
                return new string[0];
            }

        }

        public virtual XmlDocument GetReportDocument(string fileName, bool isXML)
        {
            string cacheKey = string.Empty;
            // Only XSL stylesheets get a cache key: the file name plus the job's region and DTD
            // version joined directly, e.g. "MetaData-ReportXsl-x.xsl-eu3.0". XML templates keep
            // an empty key and AddOrUpdate is skipped for them, so they are never stored here.
            if (!isXML)
            {
                string regionDtd = string.Empty;
                if (_jobOptions != null)
                {
                    regionDtd = _jobOptions?.Region + _jobOptions?.RegionalDtdVersion;
                }
                cacheKey = "MetaData-ReportXsl-" + fileName + "-" + regionDtd;
            }
            ICacheManager cacheManager = CacheFactory().GetCacheManager(typeof(ReportJob).FullName);
            XmlDocument returnValue = cacheManager.GetData(cacheKey) as XmlDocument;
            if (returnValue == null)
            {
                // On a cache miss the document is loaded from the metadata repository and, for
                // XSL, stored under the key.
                returnValue = GetXmlMetadataRepository().GetTemplateXml(fileName);
                if (!string.IsNullOrEmpty(cacheKey))
                {
                    cacheManager.AddOrUpdate(cacheKey, returnValue);
                }
            }
            return returnValue;
        }

        public virtual XmlDocument GenerateReport(long jobKey, JobQueueStatus? status = null)
        {
            // A null log list means there is nothing to report; an empty list still gives a
            // template with no failures.
            var processLogList = ProcessLogService.Value.GetProcessLogList(jobKey);
            if (processLogList == null)
                return null;

            var report = new XmlDocument();
            var job = CreateJobQueueManagerLogic().GetJobWithID(jobKey);
            _jobOptions = job?.Options;
            // A passed status overrides the job's stored status; that status picks the BuildReport
            // branch and the summary's result text.
            _jobStatus = (status.HasValue) ? status.Value : job.Status;
            _jobQueueType = (JobQueueType)job?.JobType;
            // Without both a region and a DTD version the report stays an empty document, and
            // BuildReport returns it unchanged.
            if (!string.IsNullOrEmpty(_jobOptions?.Region) && !string.IsNullOrEmpty(_jobOptions?.RegionalDtdVersion))
            {
                // Region resources must be loaded before BuildReport, because
                // GetResourceDescription looks log formats up here first.
                _resourceCollection = ObjectGeneratorInstance.GetResources(_jobOptions.Region, _jobOptions.RegionalDtdVersion);
                if(_jobQueueType == JobQueueType.SectionValidation)
                {
                    report = GetReportTemplateXmlSection();
                }
                else
                {
                    report = GetReportTemplateXml();
                    // A missing profile XML id makes the whole report null, which PreviewReport
                    // reports as unsupported.
                    if (report == null)
                    {
                        return null;
                    }
                }                
            }
            // The category map is rebuilt for each report, from the chosen template, before the
            // logs are grouped.
            _dicOptions = new Dictionary<string, List<string>>();
            if (report != null && report.DocumentElement != null)
            {
                LoadCategories(report.DocumentElement.SelectSingleNode("validations") as XmlElement, null);
            }
            foreach (var processLog in processLogList)
            {
                if (processLog.ID > 0)
                    _processLogIdDic[processLog.ID] = processLog;
                // The key drops the first two dotted parts and a trailing numeric part.
                // "Error.Val.Backbone.NotExist.1" splits into 5 parts, trim is 2, end is 5-2=3,
                // then 2 because "1" starts with a digit, giving "Backbone.NotExist". With fewer
                // than 3 parts nothing is trimmed at the front, so "A.1" gives "A".
                var s = processLog.Format.Split('.');
                var trim = 2;
                if (s.Length < 3)
                    trim = 0;
                var end = s.Count() - trim;
                if (char.IsDigit(s.Last()[0]))
                    end--;
                var key = string.Join(".", s, trim, end);
                if (!_processLogDic.ContainsKey(key))
                {
                    _processLogDic[key] = new List<IProcessLog>();
                }
                // Entries with the same key keep their list order, so the rule's info lines follow
                // the log order.
                _processLogDic[key].Add(processLog);
            }

            // BuildReport fills the template in place, and the same document is returned.
            BuildReport(report);

            return report;
        }

        public virtual XmlDocument GenerateChecklistReport(long jobKey, string region, string dtd)
        {
            // The template name is fixed per region and DTD, e.g. "eu Validation 3.0 (Full) -
            // Checklist Report Template.xml".
            string templatName = region + " Validation " + dtd + " (Full) - Checklist Report Template.xml";
            XmlDocument xa = new XmlDocument();
            
            var processLogList = ProcessLogService.Value.GetProcessLogList(jobKey);

            if (processLogList == null)
                return null;

            // A second list, fetched with filter value 4, must not be empty; the first arguments
            // of its entries carry the submission types.
            var processLogListWarning = ProcessLogService.Value.GetProcessLogList(jobKey, 4);

            if (processLogListWarning.Count() == 0)
                return null;

            var logArguments = processLogListWarning.Select(s => s.Arguments);
            List<string> stListSub = new List<string>();
            var xmlTemp = GetXmlMetadataRepository().GetTemplateXml(templatName);
            foreach (var arguments in logArguments)
            {
                var message = arguments?.FirstOrDefault();
                string key = message != null ? message.ToString() : string.Empty;
                // An argument such as "Submission Type:X" gives "X"; text after a second colon is
                // dropped, and spaces after the colon are kept.
                if (key.StartsWith("Submission Type:"))
                {
                    string subType = key.Split(':')[1];
                    stListSub.Add(subType);
                }
            }
            // With no submission type found there is no checklist, and the caller keeps its
            // default message.
            if (stListSub.Count() == 0)
                return null;
            // Collect possible submission types in submission
            var subtypesInSub = xmlTemp.DocumentElement.SelectNodes("section[@number='1.0.1']//subType/@code");
            // Only types listed under section 1.0.1 of the template and also found in the logs go
            // into the submission-types element.
            List<string> subtypes = new List<string>();
            foreach (XmlNode item in subtypesInSub)
            {
                if (stListSub.Contains(item.Value))
                {
                    subtypes.Add(item.Value);
                }
            }

            // Add elment <submission-types></submission-types>

            var subTypesNode = XmlFunctions.CreateNode(xmlTemp.DocumentElement, "submission-types");
            foreach (var subType in subtypes)
            {
                // Each submission-type carries its code and the display name of the first section
                // subType with that code.
                var subTypeNode = XmlFunctions.CreateNode(subTypesNode, "submission-type");
                XmlFunctions.CreateAttribute(subTypeNode, "code", subType);
                var subTypeForDisplay = xmlTemp.DocumentElement.SelectSingleNode("section/subType[@code='" + subType + "']");
                XmlFunctions.CreateAttribute(subTypeNode, "displayName", XmlFunctions.GetTextAttributeValue(subTypeForDisplay, "displayName"));
            }

            // Remove unuse submission type in chklist template        
            var subTypeList = xmlTemp.DocumentElement.SelectNodes("section/subType");
            // subType cells for types not seen in the logs are removed from every section; each
            // subType needs a code attribute here.
            foreach (XmlNode item in subTypeList)
            {
                if(!stListSub.Contains(item.Attributes["code"].Value))
                {                    
                    var parentNode = item.ParentNode;
                    parentNode.RemoveChild(item);                                       
                }
            }

            //Define what is the 3 point as warning, 'RequiredFile.NotExist'-only for warning, 'ExpectedFile.NotExist'-only for warning, 'PossibleFile.NotExist'- only for warning,
            // 'ExcludedFile.Exist ', ExcludedFile.Exist.Warning, MissFile.PIL.Approved, MissFile.PIL.Clean, MissFile.PIL.Annotated, MissFile.Label.Approved
            List<string> threeType = new List<string>() { "RequiredFile.NotExist", "ExpectedFile.NotExist", "PossibleFile.NotExist", "ExcludedFile.Exist", "ExcludedFile.Exist.Warning", "MissFile.PIL.Approved", "MissFile.PIL.Clean", "MissFile.PIL.Annotated", "MissFile.Label.Approved" };
            // Find relevant warning from process log.
            foreach (var processLog in processLogList)
            {
                if (processLog.ID > 0)
                    _processLogIdDic[processLog.ID] = processLog;
                var s = processLog.Format.Split('.');
                var trim = 2;
                if (s.Length < 3)
                    trim = 0;
                var end = s.Count() - trim;
                if (char.IsDigit(s.Last()[0]))
                    end--;
                var key = string.Join(".", s, trim, end);
                // Only keys in the list above are grouped; the key is derived exactly as in
                // GenerateReport.
                if (threeType.Contains(key))
                {
                    if (!_processLogDic.ContainsKey(key))
                    {
                        _processLogDic[key] = new List<IProcessLog>();
                    }
                    _processLogDic[key].Add(processLog);
                }
            }
            // Each grouped entry needs at least two arguments: the first as "Submission Type:X",
            // the second naming sections as "Invalid Section:", "Missing Section:" or
            // "Section(s):" followed by a comma-separated list.
            foreach (var error in _processLogDic.Keys)
            {
                IList<IProcessLog> list = _processLogDic[error];
                foreach (var item in list)
                {
                    var args = item.Arguments.ToArray();
                    string subTypeText = GetParameterValue(args[0], "Submission Type");
                    string noSection = GetParameterValue(args[1], "Invalid Section");
                    if (string.IsNullOrEmpty(noSection))
                        noSection = GetParameterValue(args[1], "Missing Section");
                    if (string.IsNullOrEmpty(noSection))
                        noSection = GetParameterValue(args[1], "Section(s)");
                    // E.g. "Section(s):m1-2, m1-3" gives "m1-2" and "m1-3" after splitting on
                    // commas and trimming.
                    var sections = noSection.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
                    foreach (var section in sections)
                    {
                        var subTypeNode = xmlTemp.DocumentElement.SelectSingleNode("section[@elementName='" + section + "']/subType[@code='" + subTypeText + "']");
                        // A matching cell gets status "No" once; a status already set is left
                        // alone.
                        if (subTypeNode != null)
                        {
                            var statusValue = XmlFunctions.GetTextAttributeValue(subTypeNode, "status");
                            if (string.IsNullOrEmpty(statusValue))
                            {
                                XmlFunctions.CreateAttribute(subTypeNode, "status", "No");
                            }
                        }
                    }
                }
            }

            // Remove warning not exist
            var sectionList = xmlTemp.DocumentElement.SelectNodes("section");
            foreach (XmlNode item in sectionList)
            {
                // A section is dropped when its number of cells with content "NV" or empty equals
                // the number of submission types collected. That number is at least one here, so
                // notUsed[0] exists, and its parent is the section being removed.
                XmlNodeList notUsed = item.SelectNodes("subType[@content='NV' or @content='']");
                if (notUsed.Count == stListSub.Count)
                {
                    var parentNode = notUsed[0]?.ParentNode?.ParentNode;
                    if (parentNode != null)
                    {
                        parentNode.RemoveChild(notUsed[0].ParentNode);
                    }
                }
            }

            // Job options are read only now, because the summary needs them.
            var job = CreateJobQueueManagerLogic().GetJobWithID(jobKey);
            _jobOptions = job?.Options;
            var summary = XmlFunctions.CreateNode(xmlTemp.DocumentElement, "summaries") as XmlElement;
            BuildSummary(summary);
            // swap location and sequencer
            var locationNode = summary.SelectSingleNode("summary[@id='location']");
            summary.RemoveChild(locationNode);
            summary.AppendChild(locationNode);
            var result = xmlTemp;

            return result;
        }

        private string GetParameterValue(object parameterName, string searchKey)
        {
            // The argument must be a string; the text between the first and second colon is
            // returned, or empty when the prefix with its colon does not match.
            var message = (string)parameterName;
            string result = string.Empty;
            if (message.StartsWith(searchKey + ":"))
            {
                result = message.Split(':')[1];
            }
            return result;
        }

        /// <summary>
        /// Previews the report.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        public virtual string PreviewReport(long jobKey)
        {
            // Counters are reset only here, so other entry points on a reused instance keep adding
            // to earlier totals.
            _countChecked = 0;
            _countSkipped = 0;
            _countError = 0;
            _countWarn = 0;
            _countInfor = 0;
            _countInternal = 0;
            const string errorMessage = "Report License not available or expires!";
            //check license
            var dic = ObjectGeneratorInstance.GetRegionDtdInfos();
            if (dic == null || dic.Count == 0)
            {
                return errorMessage;
            }
            var job = CreateJobQueueManagerLogic().GetJobWithID(jobKey);
            //get list dtd of region
            IList<string> dtdList = new List<string>();
            // The region is lowercased to match the map keys; TryGetValue leaves dtdList null when
            // the region is absent.
            dic.TryGetValue(job?.Options?.Region.ToLower(), out dtdList);
            if (dtdList == null || dtdList.Count == 0)
            {
                return errorMessage;
            }
            //check dtd exist in region license
            string haveDtd = dtdList.Where(i => i == job?.Options?.RegionalDtdVersion).FirstOrDefault();
            if (string.IsNullOrEmpty(haveDtd))
            {
                return errorMessage;
            }

            // GenerateReport sets _jobOptions and _jobQueueType, which the stylesheet choice below
            // reads.
            XmlDocument report = GenerateReport(jobKey);
            if (report == null)
            {
                return "The report is not supported since the application may be legacy one and does not have the validation profile.";
            }
            var xsl = new XmlDocument();
            // With no region or DTD, the stylesheet stays an empty document.
            if (!string.IsNullOrEmpty(_jobOptions?.Region) && !string.IsNullOrEmpty(_jobOptions?.RegionalDtdVersion))
            {
                if(_jobQueueType == JobQueueType.SectionValidation)
                {
                    xsl = GetReportTemplateXsl();
                }
                else
                {
                    xsl = GetReportTemplateXsl(_jobOptions.Region, _jobOptions.RegionalDtdVersion);
                }
            }
            var result = errorMessage;
            if (report != null && xsl != null)
            {
                // Transforms the filled report with the chosen stylesheet into the HTML string
                // that is returned.
                result = ReportHelper.Value.TransformXMLToHTML(report.InnerXml, xsl.InnerXml);
            }

            return result;
        }

        public virtual string ChecklistReport(long jobKey)
        {
            var result = "The Content Checklist has no content or the submission has no Submission Type!";
            try
            {
                // Only completed Compile, Import or Validation jobs qualify; each refusal returns
                // its own message instead of throwing.
                List<JobQueueType> JobTypes = new List<JobQueueType>() { JobQueueType.Compile, JobQueueType.Import, JobQueueType.Validation };
                var job = CreateJobQueueManagerLogic().GetJobWithID(jobKey);
                if (!JobTypes.Contains(job.JobType))
                    return "The selected job is not a Compile, Import or Validation job!";
                if (job.Status != JobQueueStatus.Completed)
                    return "The selected job is not a Completed job!";

                var jobOption = job.Options;
                // Only produce report if supported by the region.
                var package = TrsApplication.Value.FindRegionMefPackage(jobOption.Region, jobOption.RegionalDtdVersion) as IClientMefPackage;
                bool useChecklist;
                // HasChecklistReport is read from the region package's app settings; a missing or
                // unparsable value counts as false.
                bool.TryParse(package.Configuration?.AppSettings?.Settings["HasChecklistReport"]?.Value, out useChecklist);
                if (!useChecklist)
                    return "The selected job's region/dtd (" + jobOption.Region + jobOption.RegionalDtdVersion + ") does not contains Checklist Report!";

                // GenerateChecklistReport returns null when there are no logs or no submission
                // types, which leaves the default message.
                var report = GenerateChecklistReport(jobKey, jobOption.Region, jobOption.RegionalDtdVersion);
                // use region re-define document-matrix
                string xslFile = "document-matrix.xsl";                
                XmlDocument xsl;
                try
                {
                    // The region-specific stylesheet is tried first; if fetching it throws, the
                    // generic document-matrix.xsl is used.
                    xslFile = jobOption.Region + " Validation " + jobOption.RegionalDtdVersion + " - document-matrix.xsl";
                    xsl = GetXmlMetadataRepository().GetTemplateXml(xslFile);
                }
                catch (Exception)
                {
                    Log.Debug("Can not find the retion/dtd document-matrix.xsl : '" + xslFile + "'");
                    xslFile = "document-matrix.xsl";                    
                    xsl = GetXmlMetadataRepository().GetTemplateXml(xslFile);
                }                
                if (report != null && xsl != null)
                {
                    result = ReportHelper.Value.TransformXMLToHTML(report.InnerXml, xsl.InnerXml);
                }                
            }
            catch (Exception eee)
            {
                // Any exception is logged and the default message is returned.
                Log.Error("ChecklistReport throw exception", eee);
            }

            return result;
        }

        private string ConvertXmlToJsonAU(XmlDocument doc)
        {
            var result = new List<Dictionary<string, object>>();

            // Each element child of the root becomes one entry, named after the element and its
            // name attribute. Its sections list only children with a non-empty content attribute,
            // each giving element name, number, name and content.
            foreach (XmlNode sequenceTypeNode in doc.DocumentElement.ChildNodes)
            {
                if (sequenceTypeNode.NodeType == XmlNodeType.Element)
                {
                    var sequenceTypeObj = new Dictionary<string, object>
                    {
                        { "sequenceType", sequenceTypeNode.Name },
                        { "name", sequenceTypeNode.Attributes["name"]?.Value },
                        { "sections", new List<Dictionary<string, string>>() }
                    };

                    foreach (XmlNode sectionNode in sequenceTypeNode.ChildNodes)
                    {
                        var content = sectionNode.Attributes["content"]?.Value;
                        if (!string.IsNullOrEmpty(content))
                        {
                            var sectionObj = new Dictionary<string, string>
                            {
                                {"section", sectionNode.Name},
                                {"number", sectionNode.Attributes["number"]?.Value},
                                {"name", sectionNode.Attributes["name"]?.Value},
                                {"content", content}
                            };
                            (sequenceTypeObj["sections"] as List<Dictionary<string, string>>).Add(sectionObj);
                        }
                    }

                    result.Add(sequenceTypeObj);
                }
            }

            return JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Return JSON that contains document matrix.
        /// </summary>
        /// <returns></returns>
        public virtual string GetDocumentMatrix(string region, string version)
        {
            var result = "The Content Checklist has no content or the submission has no Submission Type!";
            try
            {
                string templateName = region + " Validation " + version + " (Full) - Checklist Report Template.xml";
                XmlDocument xa = new XmlDocument();
                var xmlTemp = GetXmlMetadataRepository().GetTemplateXml(templateName);

                var stListSub = new List<string>();

                // AU, compared without case, has its own layout; every other region uses
                // ConvertXmlToJsonOther. Any error keeps the default message.
                switch (region.ToUpper())
                {
                    case "AU":
                        result = ConvertXmlToJsonAU(xmlTemp);
                        break;
                    default:
                        result = ConvertXmlToJsonOther(xmlTemp);
                        break;
                }
            }
            catch (Exception eee)
            {
                Log.Error("GetDocumentMatrix throw exception", eee);
            }

            return result;
        }

        private string ConvertXmlToJsonOther(XmlDocument doc)
        {
            var subTypeGroups = new List<Dictionary<string, object>>();

            // The first section that holds subType elements defines the submission types; if no
            // section has any, the result is "[]".
            var section = doc.SelectSingleNode("//section[subType]");
            var documents = new List<Dictionary<string, object>>();

            if (section != null)
            {
                var subTypeList = section.SelectNodes("subType");
                foreach (XmlNode item in subTypeList)
                {
                    var subTypeCode = item.Attributes["code"]?.Value;
                    var displayName = item.Attributes["displayName"]?.Value;
                    var node = item.ParentNode;
                    // One group per submission type, holding all of that type's filled cells
                    // across the template.
                    var subTypeGroup = new Dictionary<string, object>
                    {
                        { "sequenceType", subTypeCode },
                        { "name", item.Attributes["displayName"]?.Value },
                        { "sections", GetSections(doc, subTypeCode) }
                    };
                    subTypeGroups.Add(subTypeGroup);
                }
            }

            return JsonConvert.SerializeObject(subTypeGroups, Newtonsoft.Json.Formatting.Indented);
        }

        private List<Dictionary<string, object>> GetSections(XmlDocument doc, string subTypeCode)
        {
            var documents = new List<Dictionary<string, object>>();
            // Collects every subType with this code anywhere in the document. Its section must
            // carry number and name attributes; a missing elementName gives null.
            var nodes = doc.SelectNodes("//subType[@code='" + subTypeCode + "']");

            foreach (XmlNode item in nodes)
            {
                var section = item.ParentNode;
                var content = item.Attributes["content"]?.Value;
                if (!string.IsNullOrEmpty(content))
                {
                    var obj = new Dictionary<string, object>
                    {
                        { "section", section.Attributes["elementName"]?.Value },
                        { "number", section.Attributes["number"].Value },
                        { "name", section.Attributes["name"].Value },
                        { "content", content }
                    };
                    documents.Add(obj);
                }

            }

            return documents;
        }

        public XmlDocument BuildReport(XmlDocument document)
        {
            // A template without a root is returned as is, with no summary.
            if (document.DocumentElement == null)
                return document;
            switch (_jobStatus)
            {
                // Failed job: if any grouped key is in LogMessageExcept, the template rules still
                // run, with non-failing results marked Skipped, and the built-in messages are
                // appended. Otherwise BuildReportBuiltIn clears the rules and only the built-in
                // messages remain.
                case JobQueueStatus.Failed:
                    bool isExceptRule = false;
                    foreach (var item in _processLogDic)
                    {
                        if (LogMessageExcept.Contains(item.Key))
                        {
                            isExceptRule = true;
                            break;
                        }
                    }
                    if (isExceptRule)
                    {
                        skipFailRule = true;
                        BuildReport(document.DocumentElement.SelectSingleNode("validations") as XmlElement);
                        BuildReportBuiltIn(document.DocumentElement.SelectSingleNode("validations") as XmlElement);
                    }
                    else
                    {
                        BuildReportBuiltIn(document.DocumentElement.SelectSingleNode("validations") as XmlElement);
                    }
                    break;
                case JobQueueStatus.Wait:
                case JobQueueStatus.InProcess:
                    // Waiting or running jobs get no results; all children and attributes of the
                    // validations element are removed.
                    var completeValidations = document.DocumentElement.SelectSingleNode("validations") as XmlElement;
                    completeValidations?.RemoveAll();
                    break;
                default:
                    // Other states: without a loadable custom profile only the built-in messages
                    // are shown, and BuildSummary pairs them with the failure text.
                    if (!_existCustom)
                    {
                        BuildReportBuiltIn(document.DocumentElement.SelectSingleNode("validations") as XmlElement);
                    }
                    else
                    {
                        BuildReport(document.DocumentElement.SelectSingleNode("validations") as XmlElement);
                        BuildReportBuiltIn(document.DocumentElement.SelectSingleNode("validations") as XmlElement);
                    }
                    break;
            }
            // The summary is built last because it reads the counters filled above.
            if (_jobQueueType == JobQueueType.SectionValidation)
            {
                BuildSummarySectionValidation(document.DocumentElement.SelectSingleNode("summaries") as XmlElement);
            }
            else
            {
                BuildSummary(document.DocumentElement.SelectSingleNode("summaries") as XmlElement);
            }
                        
            return document;
        }

        /// <summary>
        /// Builds the report.
        /// </summary>
        /// <param name="element">The element.</param>
        public virtual void BuildReport(XmlElement element)
        {
            if (element == null)
                return;
            // A group recurses into its child validation elements; a validation with no child
            // validation is a rule, evaluated from its validator children.
            var list = element.SelectNodes("validation");
            if (list != null && list.Count > 0)
            {
                // Resets the profile option cache for each group that holds child validations.
                _optionListProfile = new Dictionary<string, string>();
                foreach (XmlElement item in list)
                {
                    BuildReport(item);
                }
            }
            else
            {
                // A rule with no validators stays NotDefined and adds to no counter.
                ValidationReportResult result = ValidationReportResult.NotDefined;
                List<ValidationReportResult> lstResult = new List<ValidationReportResult>();
                // The validators are copied to a list first, because Evaluate removes each one
                // from the tree.
                List<XmlElement> validators = element.SelectNodes("validator").OfType<XmlElement>().ToList();
                // The rule id, with dots turned into dashes, is what IsValidated and GetValue
                // match against profile rule lists.
                _idValidation = element.Attributes["id"]?.InnerText.Replace(".", "-");
                if (validators.Count > 0)
                {
                    result = ValidationReportResult.Pass;
                    foreach (XmlElement item in validators)
                    {
                        Evaluate(element, item, ref result);
                        // With skipFailRule set, every non-Fail result, Pass included, is turned
                        // into Skipped.
                        result = skipFailRule && result != ValidationReportResult.Fail ? ValidationReportResult.Skipped : result;
                        lstResult.Add(result);
                    }
                    // The rule's result is the last validator's, unless any validator failed: Fail
                    // then Pass gives Fail, while Skipped then Pass gives Pass.
                    if (result != ValidationReportResult.Fail)
                    {
                        if (lstResult.Contains(ValidationReportResult.Fail))
                        {
                            result = ValidationReportResult.Fail;
                        }
                    }
                }

                // Written as an attribute so the stylesheet can show it.
                AddAttribute(element, "result", result.ToString());
                switch (result)
                {
                    case ValidationReportResult.Skipped:
                        _countSkipped++;
                        break;
                    case ValidationReportResult.Pass:
                        _countChecked++;
                        break;
                    // A failure counts as checked and by severity. A failed rule needs a severity
                    // attribute; values other than the three listed only add to the checked count.
                    case ValidationReportResult.Fail:
                        _countChecked++;
                        var severity = element.Attributes["severity"].InnerText;
                        switch (severity)
                        {
                            case "Error":
                                _countError++;
                                break;
                            case "Warning":
                                _countWarn++;
                                break;
                            case "Information":
                                _countInfor++;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Evaluates the specified validator.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="validator">The validator.</param>
        public virtual void Evaluate(XmlElement parent, XmlElement validator, ref ValidationReportResult result)
        {
            try
            {
                // A validator needs a type attribute. "method" calls a handler method and "log"
                // looks up process logs; any other type leaves the result unchanged. The finally
                // removes the validator even when an exception is thrown, so the output holds no
                // validator elements.
                var type = validator.Attributes["type"].InnerText;
                if (type == "method")
                {
                    // load the method
                    CallMethod(parent, validator, ref result);
                }
                else if (type == "log")
                {
                    FindProcessLog(parent, validator, ref result);
                }
            }
            finally
            {
                parent.RemoveChild(validator);
            }
        }

        /// <summary>
        /// Calls the method.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="validator">The validator.</param>
        public virtual void CallMethod(XmlElement parent, XmlElement validator, ref ValidationReportResult result)
        {
            // Without a handler, or when the named method does not exist, the result keeps its
            // previous value.
            if (CallerInstance == null)
                return;
            // The validator text names a method on the handler type, public or not, static or
            // instance. It is called with the rule element, the grouped logs and
            // GetResourceDescription, and must return bool, where true marks the rule Fail.
            var methodInfo = CallMethodHandler?.GetMethod(validator.InnerText,
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (methodInfo == null)
                return;
            var methodResolver = new Func<IJobLogEntry, string>(GetResourceDescription);
            var flag = (bool)methodInfo.Invoke(CallerInstance, new object[] { parent, _processLogDic, methodResolver });
            result = flag ? ValidationReportResult.Fail : ValidationReportResult.Pass;
        }

        /// <summary>
        /// Gets the resource description.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>System.String.</returns>
        public virtual string GetResourceDescription(IJobLogEntry entry)
        {
            if (entry == null)
                return string.Empty;

            // Rewrites text such as "SharePoint12\" that does not follow a backslash to
            // "SharePoint\"; the pattern also accepts "SharePoin" without the final t.
            string regex = @"(?<!\\)SharePoint?(\d{0,})\\";
            Regex re = new Regex(regex);

            var result = string.Empty;

            // Entries without a format use their ToString text after the first " : ".
            if (string.IsNullOrEmpty(entry.Format))
            {
                string iniValue = entry.ToString();
                int pos = iniValue.IndexOf(" : ");
                if (pos > -1)
                    iniValue = iniValue.Substring(pos + " : ".Length);
                return re.Replace(iniValue, @"SharePoint\");
            }

            result = string.Empty;
            bool found = false;
            // Region resources are searched first and must have been loaded by GenerateReport or
            // ExportWarningsXml; formats not found there fall back to the shared log message
            // resources.
            foreach (DictionaryEntry item in _resourceCollection)
            {
                if (item.Key.ToString() == entry.Format)
                {
                    found = true;
                    result = item.Value.ToString();
                    if (!string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                }
            }
            if (!found)
            {
                result = LogResourceManager.GetString(entry.Format);
            }

            try
            {
                // Fills the text's placeholders with the entry's arguments; a formatting error is
                // ignored and the unformatted text is kept.
                result = string.Format(result, entry.Arguments.ToArray());
            }
            catch
            {

            }
            if (!string.IsNullOrEmpty(result))
            {
                // description
                var pos = result.IndexOf("\r\n[]");
                if (pos >= 0)
                {
                    result = result.Substring(0, pos);
                }
                return re.Replace(result, @"SharePoint\");
            }

            // When no text was found, the format and each non-empty argument are joined: format
            // "A.B" with arguments "x", null, "y" gives "A.B, x, y".
            result = entry.Format;
            foreach (var arg in entry.Arguments)
            {
                string value = Convert.ToString(arg);
                if (!string.IsNullOrEmpty(value))
                {
                    result += String.Format(", {0}", value);
                }
            }

            return re.Replace(result, @"SharePoint\");
        }

        public virtual ResourceManager GetResource(string resourceFile)
        {
            try
            {
                // Loads the assembly from the given path and reads resources named after its file
                // name; a failure is logged and null is returned.
                var assembly = System.Reflection.Assembly.LoadFrom(resourceFile);
                if (assembly != null)
                {
                    return new ResourceManager(Path.GetFileNameWithoutExtension(resourceFile) + ".eCTDXPressLogMessage", assembly);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Finds the id of the process log.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="validator">The validator.</param>
        public virtual void FindProcessLog(XmlElement parent, XmlElement validator, ref ValidationReportResult result)
        {
            // No matching logs gives Pass, or Skipped when the rule's option is off for this job.
            result = ValidationReportResult.Pass;
            var key = validator.InnerText;
            if (!_processLogDic.ContainsKey(key))
            {
                if (!IsValidated(validator))
                {
                    result = ValidationReportResult.Skipped;
                }
                return;
            }

            if (!IsValidated(validator))
            {
                result = ValidationReportResult.Skipped;
                return;
            }

            var isInfor = false;
            // Information rules never fail, but their messages are still listed.
            if (string.Compare(parent.Attributes["severity"].InnerText, "Information", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                isInfor = true;
            }

            var errorSearchs = _processLogDic[key];
            string description = string.Empty;
            foreach (var processLog in errorSearchs)
            {
                // Internal entries are skipped here; BuildReportBuiltIn also leaves them out.
                if (processLog.ErrorType == ErrorType.Internal)
                    continue;

                description = string.Empty;

                // An entry whose first argument is "processlog" stands for another entry, whose ID
                // is its second argument; an unknown ID gives no description.
                if (processLog.Arguments.Any() &&
                    processLog.Arguments.ElementAt(0) != null &&
                    processLog.Arguments.ElementAt(0).ToString() == "processlog")
                {
                    Int64 logId = Convert.ToInt64(processLog.Arguments.ElementAt(1).ToString());
                    if (_processLogIdDic.ContainsKey(logId))
                    {
                        description = GetResourceDescription(_processLogIdDic[logId]);
                    }
                }
                else
                {
                    description = GetResourceDescription(processLog);
                }

                if (!string.IsNullOrEmpty(description))
                {
                    // A pattern attribute keeps only descriptions that the regular expression
                    // matches; the others neither fail the rule nor get listed.
                    if (validator.HasAttribute("pattern"))
                    {
                        var pattern = validator.Attributes["pattern"].Value;
                        if (!System.Text.RegularExpressions.Regex.IsMatch(description, pattern))
                        {
                            continue;
                        }
                    }

                    if(!isInfor)
                        result = ValidationReportResult.Fail;

                    // Each accepted description becomes its own info child of the rule.
                    Add(parent, "info").InnerText = description;
                }
            }
        }

        /// <summary>
        /// Adds the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public virtual XmlElement Add(XmlElement parent, string name)
        {
            // The parent must belong to a document, because the new element is created by its
            // owner document.
            var element = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Add attribute
        /// </summary>
        /// <param name="node"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual XmlAttribute AddAttribute(XmlElement node, string name, string value)
        {
            var owner = node.OwnerDocument;
            // XmlAttributeCollection.Append replaces an attribute of the same name, so calling
            // this again overwrites the value.
            var attribute = owner.CreateAttribute(name);
            attribute.InnerText = value;
            node.Attributes.Append(attribute);
            return attribute;
        }

        private bool IsValidated(XmlElement validator)
        {
            // Validators without dependingOption always run.
            var attribute = validator.Attributes["dependingOption"];
            if (attribute == null)
                return true;

            var option = attribute.InnerText;
            if (!_validationProfile)
            {
                // Without a saved profile, an option is on when ValidateDataset has it as a key; a
                // lookup that throws is cached as false.
                if (!_optionList.ContainsKey(option))
                {
                    try
                    {
                        _optionList[option] = _jobOptions.ValidateDataset.Contains(option);
                    }
                    catch
                    {
                        _optionList[option] = false;
                    }
                }
            }
            else
            {
                bool result = false;

                // A "Recommended" id is renamed to the next rec-N. _idValidation then no longer
                // reads "Recommended", so later validators of the same rule keep that name.
                if (_idValidation == "Recommended")
                {
                    _idRecommand = _idRecommand + 1;
                    _idValidation = string.Format(_nameRec, _idRecommand);
                }

                // Profile rule lists are cached per option until the next group resets the cache;
                // an option missing from ValidateDataset gives false and is not cached.
                if (_optionListProfile.ContainsKey(option))
                {
                    string value;
                    _optionListProfile.TryGetValue(option, out value);
                    result = GetValue(value);
                }
                else
                {
                    IDictionary dictionary = _jobOptions.ValidateDataset;
                    foreach (DictionaryEntry item in dictionary)
                    {
                        if (item.Key.ToString() == option)
                        {
                            _optionListProfile.Add(item.Key.ToString(), item.Value.ToString());
                            result = GetValue(item.Value.ToString());
                            break;
                        }
                    }
                }

                return result;
            }
            return _optionList[option];
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool GetValue(string value)
        {
            bool result = false;
            // True when _idValidation is one of the ';'-separated ids: "1-2-3;1-2-4" with id
            // "1-2-4" gives true.
            var listValue = value.ToString().Split(';').ToList();
            string rule = (listValue.Where(item => item == _idValidation)).FirstOrDefault();
            if (rule != null)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Builds the summary.
        /// </summary>
        /// <param name="summary">The summary.</param>
        private void BuildSummary(XmlElement summary)
        {
            // Needs job options. Each line is found or created by id, so a second call on the same
            // element updates the same nodes.
            if (summary == null || _jobOptions == null)
                return;
            // With a destination application, the location is the job's IndexXml; otherwise it is
            // built from the source values below.
            if (_jobOptions.DestinationApplicationName != null)
            {
                Add(summary, "summary", "application-name").InnerText = _jobOptions.DestinationApplicationName;
                Add(summary, "summary", "location").InnerText = _jobOptions.IndexXml;
                // Sequence numbers are padded to four digits: 7 becomes "0007".
                Add(summary, "summary", "sequence-number").InnerText = _jobOptions.DestinationSequenceNumber.ToString("0000");
            }
            else
            {
                Add(summary, "summary", "application-name").InnerText = _jobOptions.SourceApplicationName;

                string pathFormat = "{0}{1}\\{2}\\{3}";
                string regionValue = _jobOptions.Region;
                string dtdValue = _jobOptions.RegionalDtdVersion;
                string indexPath = string.Empty;

                // The index file name comes from the R022IndexName app setting of the region/DTD
                // configuration, or from the validation profile when that setting is empty.
                Configuration configuration = CreateObjectGenerator().GetConfiguration(regionValue, dtdValue);
                if (configuration != null)
                {
                    var path = configuration.AppSettings?.Settings["R022IndexName"]?.Value;
                    indexPath = string.IsNullOrEmpty(path) ? "" : path;

                }

                if (string.IsNullOrEmpty(indexPath))
                {
                    var header = CreateObjectGenerator().ResolveValidationProfile(regionValue, dtdValue);
                    indexPath = header.GetIndexPath();
                }

                // Location joins Destination, the source application, the padded sequence and the
                // index path: "out\", "APP", 7 and "index.xml" give "out\APP\0007\index.xml". No
                // separator is added after Destination.
                pathFormat = string.Format(pathFormat, _jobOptions.Destination, _jobOptions.SourceApplicationName, _jobOptions.SourceSequenceNumber.ToString("0000"), indexPath);

                Add(summary, "summary", "location").InnerText = pathFormat;

                Add(summary, "summary", "sequence-number").InnerText = _jobOptions.SourceSequenceNumber.ToString("0000");
            }

            Add(summary, "summary", "regional-backbone-version").InnerText = _jobOptions.Region + " " + _jobOptions.RegionalDtdVersion;
            Add(summary, "summary", "validation-profile").InnerText = _jobOptions.ProfileXmlId;

            var modules = string.Empty;

            // All five modules give "All"; otherwise the retained ones are listed, e.g. M1 and M3
            // give "M1, M3", and none gives an empty string.
            if (_jobOptions.RetainM1 && _jobOptions.RetainM2 && _jobOptions.RetainM3 && _jobOptions.RetainM4 && _jobOptions.RetainM5)
            {
                modules = "All";
            }
            else
            {
                var m1 = _jobOptions.RetainM1 ? "M1" : "";
                m1 = _jobOptions.RetainM2 ? (!string.IsNullOrEmpty(m1) ? m1 + ", M2" : "M2") : m1;
                m1 = _jobOptions.RetainM3 ? (!string.IsNullOrEmpty(m1) ? m1 + ", M3" : "M3") : m1;
                m1 = _jobOptions.RetainM4 ? (!string.IsNullOrEmpty(m1) ? m1 + ", M4" : "M4") : m1;
                m1 = _jobOptions.RetainM5 ? (!string.IsNullOrEmpty(m1) ? m1 + ", M5" : "M5") : m1;
                modules = m1;
            }

            Add(summary, "summary", "selected-modules").InnerText = modules;

            // Failed, running and waiting jobs show fixed text; other jobs show the counters, or
            // the failure text when no custom profile could be loaded.
            switch (_jobStatus)
            {
                case JobQueueStatus.Failed:
                    _valResult = "Validation Job failed. Please see the details below";
                    break;
                case JobQueueStatus.InProcess:
                    _valResult = "InProcess";
                    break;
                case JobQueueStatus.Wait:
                    _valResult = "Wait";
                    break;
                default:
                    if (!_existCustom)
                    {
                        _valResult = "Validation Job failed. Please see the details below";
                    }
                    else
                    {
                        _valResult = String.Format(_valResult, _countChecked, _countSkipped, _countError, _countWarn, _countInfor, _countInternal);
                    }
                    break;
            }
            Add(summary, "summary", "result").InnerText = _valResult;
        }

        /// <summary>
        /// Builds the summary section validation.
        /// </summary>
        /// <param name="summary">The summary.</param>
        private void BuildSummarySectionValidation(XmlElement summary)
        {
            if (summary == null || _jobOptions == null)
                return;

            // Same layout as BuildSummary, except that the location has no index file and a
            // selected-node line is added.
            Add(summary, "summary", "application-name").InnerText = _jobOptions.SourceApplicationName;

            string pathFormat = "{0}{1}\\{2}";

            pathFormat = string.Format(pathFormat, _jobOptions.Destination, _jobOptions.SourceApplicationName, _jobOptions.SourceSequenceNumber.ToString("0000"));

            Add(summary, "summary", "location").InnerText = pathFormat;

            Add(summary, "summary", "sequence-number").InnerText = _jobOptions.SourceSequenceNumber.ToString("0000");

            Add(summary, "summary", "regional-backbone-version").InnerText = _jobOptions.Region + " " + _jobOptions.RegionalDtdVersion;
            Add(summary, "summary", "validation-profile").InnerText = _jobOptions.ProfileXmlId;
            Add(summary, "summary", "selected-node").InnerText = _jobOptions.SelectedNodePath;
            
            switch (_jobStatus)
            {
                case JobQueueStatus.Failed:
                    _valResultSection = "Common Leaf Validation Job failed. Please see the details below";
                    break;
                case JobQueueStatus.InProcess:
                    _valResultSection = "InProcess";
                    break;
                case JobQueueStatus.Wait:
                    _valResultSection = "Wait";
                    break;
                default:
                    // Section results show only the error, warning, information and internal
                    // counts.
                    _valResultSection = String.Format(_valResultSection, _countError, _countWarn, _countInfor, _countInternal);
                    break;
            }
            Add(summary, "summary", "result").InnerText = _valResultSection;
        }

        private XmlElement Add(XmlElement parent, string name, string id)
        {
            // Reuses any child with the same id attribute, whatever its element name.
            var element = parent.SelectSingleNode($"*[@id='{id}']") as XmlElement;
            if (element != null)
                return element;

            element = Add(parent, name);
            AddAttribute(element, "id", id);
            return element;
        }

        public bool ExportReport(long jobKey, JobQueueStatus? status = null)
        {
            // Builds the report with an optional status override and uploads it; true is returned
            // whenever nothing throws.
            var report = GenerateReport(jobKey, status);
            UploadReport(report);

            return true;
        }

        private void UploadReport(XmlDocument report)
        {
            // The report goes into the output folder under the working application directory. For
            // the eaeu region with a report destination, the folder is
            // destination/application/output folder instead.
            IDirectory ctdDir = Setting.DmsWorkingApplicationDirectory.CreateFolder(ReportConfiguration.OutputFolder);

            if (Setting.RegionalName.ToLower() == "eaeu" && Setting.Job.Options.ReportDestination != null)
            {
                // Application name: the destination name, else the source name, else an empty
                // string.
                var appName = Setting.Job.Options.DestinationApplicationName == null ?
                    (Setting.Job.Options.SourceApplicationName == null ? "" : Setting.Job.Options.SourceApplicationName)
                    : Setting.Job.Options.DestinationApplicationName;
                var path = CreateDmsDirectoryPath(Setting.Job.Options.ReportDestination).Combine(appName).Combine(ReportConfiguration.OutputFolder);
                ctdDir = CreateDirectory().Create(Setting, path);
            }

            var type = Setting.TargetDocumentType;

            string filePath;
            using (var repository = ServiceHelper().GetDmsMetaRepository())
            using (var ms = new MemoryStream())
            {
                // The stream is rewound after saving so that the upload reads it from the start.
                report.Save(ms);
                ms.Position = 0;
                var nextVer = Setting.TargetVersion;
                // The report is stored as a rendition with the configured file name, document type
                // and target version.
                var rendition = repository.FolderCreateRenditionWithStream(ctdDir.Handle, ms, ReportConfiguration.ReportFileName, type, nextVer);
                var retValueFile = repository.RenditionGetFile(rendition);
                filePath = retValueFile.FullPath;
            }

            // When a style file is configured and exists on disk, it is loaded as XML and uploaded
            // under its own file name to a util subfolder next to the report.
            if (!string.IsNullOrEmpty(ReportConfiguration.ReportStyle))
            {
                var dir = ctdDir.CreateFolder("util");
                if (VELTATIA.TRS.Common.Win.IO.File.Exists(ReportConfiguration.ReportStyle))
                {
                    using (var repo = ServiceHelper().GetDmsMetaRepository())
                    using (var ms = new MemoryStream())
                    {
                        var doc = new XmlDocument();
                        doc.Load(ReportConfiguration.ReportStyle);
                        doc.Save(ms);
                        ms.Position = 0;

                        var renditionName = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(ReportConfiguration.ReportStyle);
                        var fileInfo = VELTATIA.TRS.Common.Win.IO.Path.GetExtension(ReportConfiguration.ReportStyle);
                        var fileFormat = fileInfo.Trim('.');

                        var nextVer = Setting.TargetVersion;

                        repo.FolderCreateRenditionWithStream(dir.Handle, ms, renditionName, type, nextVer);
                    }
                }
            }
        }

        public T UpdateReportConfiguration<T>(IXmlSubmission submission, T reportConfiguration, string baseProfileName) where T : IReportConfig, new()
        {
            // Placeholders: @SequenceNumber becomes the submission sequence, @TimeStamp the local
            // time as yyyy-MM-dd-HH-mm-ss, and @ProfileName the base profile name. ReportStyle is
            // set below.
            T result = new T
            {
                OutputFolder = reportConfiguration.OutputFolder.Replace("@SequenceNumber", submission.Sequence.ToString()),
                ReportFileName = reportConfiguration.ReportFileName.Replace("@SequenceNumber", submission.Sequence.ToString()).Replace("@TimeStamp", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")),
                ReportTemplate = reportConfiguration.ReportTemplate.Replace("@ProfileName", baseProfileName)
            };


            // Only the folder part of the schema configuration path is kept.
            var uriSchemaFile = Path.GetDirectoryName(submission.Settings.ServerRegion.SchemaConfigurationPath);
            // The template and style paths are placed under the schema configuration folder, and
            // the template keeps the @ProfileName substitution above.
            result.ReportTemplate = Path.Combine(uriSchemaFile, result.ReportTemplate);
            result.ReportStyle = Path.Combine(uriSchemaFile, reportConfiguration.ReportStyle);

            return result;
        }

        public virtual void BuildReportFailed(XmlElement element)
        {
            if (element == null)
                return;
            // Clears the element and rebuilds it as one N/A category that holds a failed "Built-in
            // messages" rule, with one info line per Error-type log entry.
            element.RemoveAll();
            var newCategory = element.OwnerDocument.CreateElement("validation");
            newCategory.SetAttribute("id", "N/A");
            newCategory.SetAttribute("description", "Error causing failed job");
            var builtInMessages = newCategory.OwnerDocument.CreateElement("validation");
            builtInMessages.SetAttribute("id", "N/A");
            builtInMessages.SetAttribute("description", "Built-in messages");
            builtInMessages.SetAttribute("severity", "Error");
            builtInMessages.SetAttribute("result", "Failed");
            var logList = _processLogDic.Values;
            string description = string.Empty;
            foreach (var errorSearchs in logList)
            {
                foreach (var processLog in errorSearchs)
                {
                    if (processLog.ErrorType != ErrorType.Error)
                        continue;

                    description = string.Empty;

                    if (processLog.Arguments.Any() &&
                        processLog.Arguments.ElementAt(0) != null &&
                        processLog.Arguments.ElementAt(0).ToString() == "processlog")
                    {
                        Int64 logId = Convert.ToInt64(processLog.Arguments.ElementAt(1).ToString());
                        if (_processLogIdDic.ContainsKey(logId))
                        {
                            description = GetResourceDescription(_processLogIdDic[logId]);
                        }
                    }
                    else
                    {
                        description = GetResourceDescription(processLog);
                    }

                    if (!string.IsNullOrEmpty(description))
                    {
                        Add(builtInMessages, "info").InnerText = description;
                    }
                }
            }

            newCategory.AppendChild(builtInMessages);
            element.AppendChild(newCategory);
        }

        public virtual void BuildReportBuiltIn(XmlElement element)
        {
            if (element == null)
                return;

            var newCategory = element.OwnerDocument.CreateElement("validation");
            // A failed job without excepted keys loses all template rules; only the built-in
            // messages remain.
            if (_jobStatus == JobQueueStatus.Failed && !skipFailRule)
            {
                element.RemoveAll();
            }

            var logList = _processLogDic.Values;
            string description = string.Empty;
            foreach (var errorSearchs in logList)
            {
                foreach (var processLog in errorSearchs)
                {
                    // Only entries other than Warning and Internal are listed, and only those that
                    // CheckBuiltIn does not match to a template category.
                    if (processLog.ErrorType == ErrorType.Warning || processLog.ErrorType == ErrorType.Internal)
                        continue;

                    if (!CheckBuiltIn(processLog))
                    {
                        continue;
                    }

                    // Each listed entry adds to the internal count shown in the summary; its
                    // process date is converted to the user's time before formatting.
                    _countInternal++;
                    processLog.DataModel = UserService.Value.ConvertDateTimeFromLocal2UserBaseonObject(processLog.DataModel, null);
                    description = string.Empty;

                    DateTime date = Convert.ToDateTime(processLog.DataModel.ProcessDate);
                    if (processLog.Arguments.Any() &&
                        processLog.Arguments.ElementAt(0) != null &&
                        processLog.Arguments.ElementAt(0).ToString() == "processlog")
                    {
                        Int64 logId = Convert.ToInt64(processLog.Arguments.ElementAt(1).ToString());
                        if (_processLogIdDic.ContainsKey(logId))
                        {
                            // Each line reads "[MMM dd, yyyy HH:mm:ss ] [process type] [error
                            // type] description".
                            description = "[" + date.ToString("MMM dd, yyyy HH:mm:ss ") + "] " + "[" + processLog.ProcessType.ToString() + "] " + "[" + processLog.ErrorType.ToString() + "] " + GetResourceDescription(_processLogIdDic[logId]);
                        }
                    }
                    else
                    {
                        description = "[" + date.ToString("MMM dd, yyyy HH:mm:ss ") + "] " + "[" + processLog.ProcessType.ToString() + "] " + "[" + processLog.ErrorType.ToString() + "] " + GetResourceDescription(processLog);
                    }

                    if (!string.IsNullOrEmpty(description))
                    {
                        Add(newCategory, "internal").InnerText = description;
                    }
                }
            }
            // The check uses the running counter for this instance, not only the lines added in
            // this call.
            if (_countInternal > 0)
                element.AppendChild(newCategory);
        }

        public bool CheckBuiltIn(IProcessLog log)
        {
            bool result;
            // With no entry or no category map, every entry counts as built-in.
            if (!(log != null && _dicOptions != null) || _dicOptions.Count == 0)
            {
                result = true;
            }
            else
            {
                var profileValue = string.Empty;
                var stringResource = log.DataModel.StringResourceId;
                // Only resource ids starting with Error., Warning. or Information. are compared.
                // E.g. "Error.Val.Backbone.NotExist.Msg" reduces to "Backbone.NotExist" and is
                // left out when any category lists that validator key.
                if (stringResource.StartsWith("Error.") || stringResource.StartsWith("Warning.") || stringResource.StartsWith("Information."))
                {                    
                    stringResource = ReplaceStringResourceId(stringResource);
                    foreach (var dic in _dicOptions)
                    {
                        if (dic.Value.Any(x => x == stringResource))
                        {
                            return false;
                        }
                    }
                    result = true;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        private void LoadCategories(XmlElement element, string description)
        {
            if (element == null)
                return;

            // A validation without severity is a category whose description passes down to its
            // children; once set, it also carries over to later siblings that have a severity.
            var list = element.SelectNodes("validation");
            if (list != null && list.Count > 0)
            {
                foreach (XmlElement item in list)
                {
                    var sever = item.Attributes["severity"]?.InnerText;
                    if (string.IsNullOrEmpty(sever))
                    {
                        description = item.Attributes["description"]?.InnerText;
                    }

                    LoadCategories(item, description);
                }
            }
            else
            {
                List<XmlElement> validators = element.SelectNodes("validator").OfType<XmlElement>().ToList();
                if (validators.Count > 0)
                {
                    foreach (var item in validators)
                    {
                        // A rule's non-empty validator texts are recorded once each under the
                        // current description; rules outside any category are not recorded.
                        var errorLog = item.InnerText;
                        if (!String.IsNullOrEmpty(errorLog) && !String.IsNullOrEmpty(description))
                        {
                            if (!_dicOptions.ContainsKey(description))
                            {
                                var errLog = new List<string>();
                                errLog.Add(errorLog);
                                _dicOptions.Add(description, errLog);
                            }
                            else
                            {
                                var errLog = _dicOptions[description];
                                if (!errLog.Any(x => x == errorLog))
                                {
                                    errLog.Add(errorLog);
                                }
                                _dicOptions[description] = errLog;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the first two dotted parts and the last one. For example,
        /// "Error.Val.Backbone.NotExist.Msg" becomes "Backbone.NotExist". With fewer than 3 dots,
        /// no last part is dropped.
        /// </summary>
        private string ReplaceStringResourceId(string stringResource)
        {
            // With no dot left, IndexOf gives -1 and Substring(0) keeps the whole text, so "A.B"
            // becomes "B"; LastIndexOf then finds no dot and nothing more is cut.
            int index = stringResource.IndexOf(".");
            stringResource = stringResource.ToString().Substring(index + 1);
            index = stringResource.IndexOf(".");
            stringResource = stringResource.Substring(index + 1);
            index = stringResource.LastIndexOf(".");
            if (index >= 0)
                stringResource = stringResource.Substring(0, index);

            return stringResource;
        }

        /// <summary>
        /// Export to warnings.xml
        /// </summary>
        /// <returns></returns>
        public virtual bool ExportWarningsXml()
        {
            // Returns false with no settings, no grouped logs, no warnings template, or on any
            // exception; otherwise true, even when nothing was uploaded.
            if (Setting == null)
            {
                return false;
            }
            try
            {
                var setting = Setting;
                // Get Process Log (Warning)
                GetProcessLogWarningList(setting.Job.ID);
                if (_processLogDic == null || _processLogDic.Count == 0)
                {                    
                    return false;
                }
                // get warnings.xml
                XmlDocument warningsReport = GetWarningsXml(setting.RegionalName, setting.RegionalDtdVersion);
                if (warningsReport == null || warningsReport.DocumentElement == null)
                {                    
                    return false;
                }
                // Resources are loaded before BuildWarningsXml, which resolves descriptions
                // through GetResourceDescription.
                _resourceCollection = ObjectGeneratorInstance.GetResources(setting.RegionalName, setting.RegionalDtdVersion);
                // build report
                BuildWarningsXml(warningsReport.DocumentElement);
                // clean useless element
                RemoveUnusedElement(warningsReport.DocumentElement);
                // upload warnings.xml
                if (warningsReport.DocumentElement != null)
                {
                    // The upload happens only if some top-level rule survived the cleanup.
                    XmlNodeList xnList = warningsReport.DocumentElement.SelectNodes("rule");
                    if (xnList != null && xnList.Count > 0)
                    {
                        UploadWarningsXml(warningsReport);
                    }
                }                
            }
            catch
            {
                return false;
            }

            return true;
        }

        public virtual void GetProcessLogWarningList(long jobkey)
        {
            // Logs fetched with filter value 1 are grouped and indexed exactly as in
            // GenerateReport.
            var list = ProcessLogService.Value.GetProcessLogList(jobkey, 1);
            if (list == null)
                return;
            foreach (var processLog in list)
            {
                if (processLog.ID > 0)
                    _processLogIdDic[processLog.ID] = processLog;
                var s = processLog.Format.Split('.');
                var trim = 2;
                if (s.Length < 3)
                    trim = 0;
                var end = s.Count() - trim;
                if (char.IsDigit(s.Last()[0]))
                    end--;
                var key = string.Join(".", s, trim, end);
                if (!_processLogDic.ContainsKey(key))
                {
                    _processLogDic[key] = new List<IProcessLog>();
                }
                _processLogDic[key].Add(processLog);
            }            
        }

        public virtual XmlDocument GetWarningsXml(string regionalName, string regionalDtdVersion)
        {
            var warningsReport = new XmlDocument();
            try
            {
                var reportNames = GetReportNames(regionalName, regionalDtdVersion);
                foreach (var reportName in reportNames)
                {
                    // The first file whose name ends with warnings.xml is fetched under its
                    // region/version name; a failure gives null.
                    if (reportName.EndsWith("warnings.xml"))
                    {                        
                        var file = Path.GetFileName(reportName);
                        if (!string.IsNullOrEmpty(file))
                        {
                            file = string.Format(_fileName, regionalName, regionalDtdVersion, file);
                            warningsReport = GetReportDocument(file, true);
                            break;
                        }                        
                    }
                }
            }
            catch
            {
                return null;
            }
            return warningsReport;
        }

        public virtual void BuildWarningsXml(XmlElement element)
        {
            if (element == null)
                return;

            var list = element.SelectNodes("rule");
            if (list != null && list.Count > 0)
            {
                foreach (XmlElement item in list)
                {
                    BuildWarningsXml(item);
                }
            }
            else
            {
                // At a leaf rule, each comment holds a log key. The comment is removed and one new
                // comment is added for each non-empty description of the matching entries; keys
                // with no logs simply disappear.
                List<XmlElement> comments = element.SelectNodes("comment").OfType<XmlElement>().ToList();
                
                if (comments.Count > 0)
                {
                    foreach (XmlElement item in comments)
                    {
                        var key = item.InnerText;
                        element.RemoveChild(item);
                        if (!_processLogDic.ContainsKey(key))
                        {
                            // Clean up warnings.xml, remove element if could not find related process log.
                            continue;
                        }
                        var errorSearchs = _processLogDic[key];
                        string description = string.Empty;
                        // Unlike FindProcessLog, Internal entries are not skipped here.
                        foreach (var processLog in errorSearchs)
                        {
                            description = string.Empty;

                            if (processLog.Arguments.Any() &&
                                processLog.Arguments.ElementAt(0) != null &&
                                processLog.Arguments.ElementAt(0).ToString() == "processlog")
                            {
                                Int64 logId = Convert.ToInt64(processLog.Arguments.ElementAt(1).ToString());
                                if (_processLogIdDic.ContainsKey(logId))
                                {
                                    description = GetResourceDescription(_processLogIdDic[logId]);
                                }
                            }
                            else
                            {
                                description = GetResourceDescription(processLog);
                            }

                            if (!string.IsNullOrEmpty(description))
                            {
                                Add(element, "comment").InnerText = description;
                            }
                        }
                    }
                }
            }
        }



        public virtual void UploadWarningsXml(XmlDocument report)
        {
            // warnings.xml is stored in the working submission directory, not in the report output
            // folder.
            IDirectory ctdDir = Setting.DmsWorkingSubmissionDirectory;
            var type = Setting.TargetDocumentType;

            using (var repository = ServiceHelper().GetDmsMetaRepository())
            using (var ms = new MemoryStream())
            {
                // The stream is rewound after Save before this upload, as in UploadReport.
                report.Save(ms);
                ms.Position = 0;
                var nextVer = Setting.TargetVersion;
                repository.FolderCreateRenditionWithStream(ctdDir.Handle, ms, "warnings.xml", type, nextVer);
                
            }                        
        }

        public virtual void RemoveUnusedElement(XmlElement element)
        {
            if (element == null)
                return;

            // Only top-level rule elements are checked; a rule left with no comment children is
            // removed.
            var list = element.SelectNodes("rule");
            if (list != null && list.Count > 0)
            {
                foreach (XmlElement item in list)
                {
                    var comments = item.SelectNodes("comment")?.OfType<XmlElement>()?.ToList();
                    if (comments == null || comments.Count == 0)
                    {
                        element.RemoveChild(item);
                    }
                }
            }
        }
    }
}
