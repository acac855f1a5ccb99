/*
 * Supports importing eCTD sequences held in DMS storage: it loads index and regional XML files
 * through the DMS, works out the region name and DTD/guidance version by matching them against the
 * installed region DTD records and packages, and checks the target application and sequence before
 * an import job is queued. Collaborators arrive by Unity property injection; the lazy application
 * object answers region, package and DTD lookups, and factory delegates supply the eCTD
 * application, job queue and service helper. Most lookups start with LoadXmlDocument, which
 * returns null on any failure, and callers treat that as "nothing found" and return an empty
 * string, an empty dictionary or null rather than throwing.
 */
using VELTATIA.TRS.Common.Core.Interface;
using Log = log4net.ILog;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Job.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Comparers;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using UnityInject = Unity.DependencyAttribute;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using VELTATIA.TRS.Common.Data.Interface;
using System.Configuration;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using Submission = VELTATIA.TRS.Common.Region.Core.Base.Logic.Submission;
using ClientRegionDtd = VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ClientRegionDtd;

namespace VELTATIA.TRS.eCTD.Main.Logic
{
    /// <summary>
    /// Apart from the cached service helper, no state is kept between calls, so the public methods
    /// can be called in any order.
    /// </summary>
    public class ImportLogic
    {
        /// <summary>
        /// Attribute names GetDtdVersionFromXml accepts as the DTD version; the first attribute in
        /// document order whose name is in this list wins, whichever of the two it is.
        /// </summary>
        private readonly List<string> _dtdVersionKeys = new List<string>()
        {
            "dtd-version",
            "schema-version"
        };

        /// <summary>
        /// Resolved on first use of Value; region DTD records and region/ELNEREN package lookups
        /// all go through this one instance.
        /// </summary>
        [UnityInject]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        [UnityInject]
        public Lazy<IDataProcessor> DataProcessor { get; set; }

        /// <summary>
        /// Invoked once in each method that needs an application object, so no application instance
        /// is shared between calls.
        /// </summary>
        [UnityInject]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        [UnityInject]
        public Func<JobQueue> CreateJobQueue { get; set; }

        [UnityInject]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Caches the first helper the factory returns; while no factory is injected the property
        /// yields null.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        private static readonly Log Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Combined with "/leaf" into an XPath relative to the root element, so only a leaf under a
        /// direct child of the root with this name is found.
        /// </summary>
        private const string M1NodeName = "m1-administrative-information-and-prescribing-information";
        private const string XlinkAttributeName = "xlink:href";
        public const string RegionalFilePathKeyName = "RegionalFilePath";
        public const string RegionalDtdVersionKeyName = "DtdVersion";
        public const string RegionKeyName = "Region";
        /// <summary>
        /// Key read from the host application's own AppSettings by IsSetLeafFinalVisible.
        /// </summary>
        private const string SetLeafFinalVisbleConfigName = "Import.SetLeafFinal.Visible";
        private const string DossierContentDetailsName = "doc:DrugRegistrationDocDossierContentDetails";
        private const string XmlnsAttributeName = "xmlns:doc";

        /// <summary>
        /// Follows the index's m1 leaf to the regional XML, derives the region name from that
        /// file's folder and name, reads the DTD version from its attributes and delegates to the
        /// four-argument overload; any exception is logged and an empty dictionary is returned.
        /// </summary>
        public Dictionary<string, Tuple<string, string, string, bool>> GetRegionalInformation(string indexFileName)
        {
            Dictionary<string, Tuple<string, string, string, bool>> regionDtdDetailsMapping = new Dictionary<string, Tuple<string, string, string, bool>>();

            try
            {
                string fullPathRegionalXml = GetRegionalPathFromIndex(indexFileName);

                string regionName = string.Empty;
                if(!string.IsNullOrEmpty(fullPathRegionalXml))
                {
                    // try to get from parent folder
                    string folder = Path.GetDirectoryName(fullPathRegionalXml);
                    // Only the alternate separator is searched; when the folder contains none, pos
                    // is -1 and the region name stays empty.
                    int pos = folder.LastIndexOf(Path.AltDirectorySeparatorChar);
                    XmlDocument regionXml = LoadXmlDocument(fullPathRegionalXml);
                    // The checksum of the DOCTYPE's DTD is taken here so the overload can choose
                    // between several guidances that share one schema version.
                    string dtdChecksum = GetDTDChecksum(fullPathRegionalXml, regionXml);

                    if (pos >= 0 && pos < folder.Length)
                    {
                        regionName = folder.Substring(pos + 1).ToUpper();
                    }

                    // If regionName is QC/QCQ then should get from filename QCQ-index-R02.xml
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullPathRegionalXml);
                    // A file name not starting with the lower-cased folder name overrides the
                    // region with its prefix before the first '-': folder "abc" with file
                    // "def-index" gives "DEF". A name with no '-' or one starting with '-' keeps
                    // the folder name.
                    if (!string.IsNullOrEmpty(fileNameWithoutExtension) && !string.IsNullOrEmpty(regionName) && !fileNameWithoutExtension.StartsWith(regionName.ToLower()))
                    {
                        int firstSeparatorPosition = fileNameWithoutExtension.IndexOf("-");
                        if (firstSeparatorPosition > 0)
                        {
                            regionName = fileNameWithoutExtension.Substring(0, firstSeparatorPosition).ToUpper();
                        }
                    }


                    string currentDtdVersion = string.Empty;
                    if (regionXml != null && regionXml.DocumentElement != null)
                    {
                        // Searches the whole document tree, not just the root, for the first
                        // dtd-version or schema-version attribute.
                        currentDtdVersion = GetDtdVersionFromXml(regionXml.DocumentElement, _dtdVersionKeys);
                    }

                    regionDtdDetailsMapping = GetRegionalInformation(fullPathRegionalXml, regionName, currentDtdVersion, dtdChecksum);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Import: GetRegionalInformation: DetectDtdVersion", ex);
                Log.Error("Import: GetRegionalInformation: DetectDtdVersion:Source:: " + ex.Source);
                Log.Error("Import: GetRegionalInformation: DetectDtdVersion:StackTrace:: " + ex.StackTrace);

            }

            return regionDtdDetailsMapping;
        }

        /// <summary>
        /// Builds one entry per matching guidance, keyed "REGION version", holding region, region
        /// DTD version, file path and a flag marking the default. Candidates must match the region
        /// case-insensitively and the schema version exactly, and they are ordered by guidance
        /// number, highest first. Example: EU schema "3.0" with guidances 2 ("3.0.2") and 1
        /// ("3.0.1"), neither flagged: the default is "3.0.2", but a checksum equal to guidance 1's
        /// narrows the result to "EU 3.0.1" flagged true. With no candidates the dictionary is
        /// empty.
        /// </summary>
        public Dictionary<string, Tuple<string, string, string, bool>> GetRegionalInformation(string regionFilePath, string regionName, string defaultDtdVersion, string dtdChecksum)
        {
            Dictionary<string, Tuple<string, string, string, bool>> regionDtdDetailsMapping = new Dictionary<string, Tuple<string, string, string, bool>>();

            if (!string.IsNullOrEmpty(defaultDtdVersion))
            {
                IRegionDTDInfo[] regionInfo = TrsApplication.Value.RegionDtdInfos.Where(t => t.RegionName.Equals(regionName, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                            t.DTDSchemaVersion == defaultDtdVersion)
                                                                                  .OrderByDescending(r => r.GuidanceNumber)
                                                                                  .ToArray();

                // A record flagged DefaultDTDRegion is preferred; otherwise the highest guidance
                // number is taken as the default.
                defaultDtdVersion = regionInfo.FirstOrDefault(r => r.DefaultDTDRegion)?.RegionDTDVersion;
                if (string.IsNullOrEmpty(defaultDtdVersion)) defaultDtdVersion = regionInfo.FirstOrDefault()?.RegionDTDVersion ?? defaultDtdVersion;

                // Multiple guidance
                if (regionInfo.Count() > 1)
                {
                    // Get with checksum
                    // Check DtdChecksum is valid otherwise use the first guidance
                    if (!string.IsNullOrEmpty(dtdChecksum))
                    {
                        // Compared case-insensitively; when nothing matches, all candidates are
                        // kept and the default picked above stands.
                        IRegionDTDInfo dtdInfo = regionInfo.FirstOrDefault(t => t.DTDSchemaChecksum.ToUpper() == dtdChecksum.ToUpper());
                        if (dtdInfo != null)
                        {
                            defaultDtdVersion = dtdInfo.RegionDTDVersion;
                            regionInfo = new List<IRegionDTDInfo> { dtdInfo }.ToArray();
                        }
                    }
                }


                foreach (IRegionDTDInfo info in regionInfo)
                {
                    // Dictionary.Add throws ArgumentException if two candidates share a
                    // RegionDTDVersion; the callers shown here catch and log it.
                    regionDtdDetailsMapping.Add(regionName + " " + info.RegionDTDVersion,
                        Tuple.Create(regionName, info.RegionDTDVersion, regionFilePath, defaultDtdVersion == info.RegionDTDVersion));
                }
            }
            else
            {
                // Without a version there is one entry keyed by the region name alone, with an
                // empty version and the flag false.
                regionDtdDetailsMapping.Add(regionName ?? "", Tuple.Create(regionName, string.Empty, regionFilePath, false));
            }

            return regionDtdDetailsMapping;
        }
        /// <summary>
        /// Finds the DMS volume for the path, takes the part after the volume name as the file's
        /// path inside the volume, downloads the content into a temporary file and parses it.
        /// Returns null when no volume matches, the download throws or the XML does not parse. The
        /// document is fully loaded into memory before the temp file is disposed, so it remains
        /// usable after return.
        /// </summary>
        public XmlDocument LoadXmlDocument(string indexXmlPath)
        {
            // Paths are normalised to the primary separator so the volume lookup and the
            // volume-name search below see one form.
            indexXmlPath = indexXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            DmsVolume volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(indexXmlPath);
            if (volume == null)
                return null;

            // Extension without the dot, e.g. "index.xml" gives "xml"; it selects the file record
            // and the content type.
            string extension = Path.GetExtension(indexXmlPath).Replace(".", "");

            string tempFileFullPath;
            string fileName = null;

            #region get temp file

            string volumeName = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            string applicationFile = indexXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            int index = applicationFile.IndexOf(volumeName);
            // Everything after the first occurrence of the volume name becomes the in-volume file
            // path used by the metadata lookup.
            fileName = indexXmlPath.Substring(index + volume.Name.Length);

            using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
            {
                DmsFile indexFile = dmsMetaRepository.VolumeGetDmsFileFromPath(volume, fileName, extension);

                using (TempFile tempZipIndexXml = new TempFile())
                {
                    tempFileFullPath = tempZipIndexXml.FullName;
                    // Makes the download target end with the source extension even when the temp
                    // file's own name has none.
                    if (!tempFileFullPath.EndsWith("." + extension))
                    {
                        tempFileFullPath += "." + extension;
                    }

                    try
                    {
                        // Any exception from the download is swallowed and reported as null.
                        dmsMetaRepository.FileGetFileWithContentType(indexFile, extension, tempFileFullPath);
                    }
                    catch
                    {
                        return null;
                    }

                    XmlDocument indexXmlDocument = new XmlDocument();
                    try
                    {
                        // With no resolver, the DOCTYPE's DTD and any external entities are not
                        // fetched while parsing.
                        indexXmlDocument.XmlResolver = null;
                        indexXmlDocument.Load(tempFileFullPath);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    return indexXmlDocument;
                }
            }

            #endregion
        }

        /// <summary>
        /// Resolves the DOCTYPE system id against the XML file's folder, locates and logs into its
        /// DMS volume, and asks the repository for the stored checksum of that DTD file. Returns an
        /// empty string when there is no DOCTYPE, no volume, a failed login, an unsplittable path
        /// or any exception (a null document included), and null when the DTD file record is not
        /// found; callers test both with IsNullOrEmpty.
        /// </summary>
        public string GetDTDChecksum(string xmlFileName, XmlDocument xmlDoc)
        {

            try
            {
                XmlDocumentType docType = xmlDoc.DocumentType;
                if (docType != null)
                {
                    string systemId = docType.SystemId;

                    // A relative system id such as "../dtd/x.dtd" is joined to the XML's folder
                    // and its ".." segments collapsed.
                    string fullPath = Path.ResolveRelativePaths(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(xmlFileName), systemId));
                    DmsVolume dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(fullPath);

                    // Cannot find dms volume
                    if (dmsVolume == null) return string.Empty;

                    if(ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
                    {
                        var extension = System.IO.Path.GetExtension(fullPath).Replace(".", "");
                        var volumeName = dmsVolume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        var dmsPath = fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                        using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                        {
                            try
                            {
                                string node = null;
                                string path = null;
                                if (dmsMetaRepository.SplitFullName(dmsPath, out node, out volumeName, out path))
                                {
                                    // The split path is trimmed of trailing separators so it names
                                    // a file rather than a folder.
                                    path = path.TrimEnd(Path.DirectorySeparatorChar);
                                    DmsFile dmsFile = dmsMetaRepository.VolumeGetDmsFileFromPath(dmsVolume, path, extension);
                                    if (dmsFile == null)
                                    {
                                        return null;
                                    }

                                    return dmsMetaRepository.FileGetChecksumNoContentype(dmsFile);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error("GetDTDChecksum: Error with DmsFile", e);
                                return string.Empty;
                            }
                        }
                    }
                    return string.Empty;

                }
            }
            catch (Exception e)
            {
                Log.Error("GetDTDChecksum: Error to get dmsVolume or Login Dms", e);
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// The predicate is true only when every Submission in the collection has the given region,
        /// ignoring case; items of other types are skipped by OfType, and an empty collection
        /// satisfies All.
        /// </summary>
        public bool VerifyTargetDifferentRegion(string applicationName, string region)
        {
            var ectdApp = CreateEctdApplication();
            Func<System.Collections.CollectionBase, bool> submissionPredicate = submissionCollection =>
                submissionCollection.OfType<Submission>().All(sub =>
                    string.Equals(sub.Region, region, StringComparison.InvariantCultureIgnoreCase));
            return ectdApp.IsNewSequenceValid(applicationName, submissionPredicate);
        }


        /// <summary>
        /// Rejects an import whose guidance is lower than one already used by a sequence of the
        /// same region in the target application. The out value starts as the imported version, and
        /// the method returns true with it unchanged if the target region package or its
        /// ClientRegionDtd is missing. Otherwise the out value is overwritten with the version
        /// recorded by the predicate, which is empty when the predicate never looked at a
        /// submission.
        /// </summary>
        public bool VerifyTargetApplicationIsHigherDtdVersion(string applicationName, string region, string dtdVersionImport, out string higherDtd)
        {
            var ectdApp = CreateEctdApplication();
            var comparer = new StringVersionNumberComparer<string>();
            var higherDtdVersion = string.Empty;
            higherDtd = dtdVersionImport;
            var targetRegionMefPackage = TrsApplication.Value.FindRegionMefPackage(region, dtdVersionImport) as IClientMefPackage;
            if (!(targetRegionMefPackage?.EctdRegionDtd is ClientRegionDtd targetRegionDtd))
            {
                Log.WarnFormat("Failed to find target region package for region [{0}] and guidance [{1}]", region, dtdVersionImport);
                return true;
            }
            Func<System.Collections.CollectionBase, bool> submissionPredicate = submissionCollection =>
            {
                // Existing sequences rank higher on schema version first, then guidance number:
                // existing "3.0" guidance 3 against target "3.0" guidance 2 compares equal, 3 > 2,
                // so the predicate returns false.
                var modifyDtdVerInExistedSequences = submissionCollection.OfType<Submission>().Where(sub => string.Equals(sub.Region, region, StringComparison.InvariantCultureIgnoreCase)).Any(sub =>
                {
                    // A submission whose region package cannot be found is treated as not higher.
                    if (!(TrsApplication.Value.FindRegionMefPackage(sub.Region, sub.Version) is IClientMefPackage regionMefPackage))
                        return false;
                    var existingGuidance = regionMefPackage.EctdRegionDtd as ClientRegionDtd;
                    string schemaVersion = existingGuidance.DTDSchemaVersion;
                    var comparerResult = comparer.Compare(schemaVersion, targetRegionDtd.DTDSchemaVersion);
                    // Set for every submission inspected; because Any stops at the first higher
                    // one, after a rejection this holds that submission's region DTD version.
                    higherDtdVersion = existingGuidance.RegionDTDVersion;
                    if (comparerResult > 0)
                        return true;
                    if (comparerResult == 0)
                    {
                        return existingGuidance.GuidanceNumber > targetRegionDtd.GuidanceNumber;
                    }
                    return false;

                });
                return !modifyDtdVerInExistedSequences;
            };

            var isValid = ectdApp.IsNewSequenceValid(applicationName, submissionPredicate);
            higherDtd = higherDtdVersion;
            return isValid;
        }

        /// <summary>
        /// Returns the DTD version unchanged; the region is not used.
        /// </summary>
        public string GetSpecVersionFromDtdVersion(string region, string dtdVersion)
        {
            return dtdVersion;
        }

        /// <summary>
        /// Returns the regional file path named by the first m1 leaf's xlink:href, joined to the
        /// index's folder, or an empty string when the index cannot be loaded or has no such leaf
        /// or href.
        /// </summary>
        public string GetRegionalPathFromIndex(string indexFilePath)
        {
            string path = string.Empty;
            XmlDocument idxDoc = LoadXmlDocument(indexFilePath);

            if (idxDoc != null && idxDoc.DocumentElement != null)
            {
                XmlNode node = idxDoc.DocumentElement.SelectSingleNode(string.Format("{0}/leaf", M1NodeName));

                if (node?.Attributes != null && node.Attributes[XlinkAttributeName] != null)
                {
                    var regionDtdValue = node.Attributes[XlinkAttributeName].Value;
                    path = Path.Combine(Path.GetDirectoryName(indexFilePath), regionDtdValue);
                    // Relative segments are collapsed only when "/../" appears after the first
                    // character.
                    if (path.IndexOf("/../") > 0)
                        path = Path.ResolveRelativePaths(path);
                }
            }

            return path;
        }

        public bool IsApplicationExist(string applicationName)
        {
            var ectdApp = CreateEctdApplication();

            return ectdApp.Exists(applicationName);
        }

        public bool IsSequenceExist(string applicationName, int sequence)
        {
            IEctdApplication app = CreateEctdApplication();
            return app.IsSequenceExist(applicationName, sequence);
        }

        /// <summary>
        /// Returns the template version unchanged; the region is not used.
        /// </summary>
        public string GetDtdVersionFromTemplateVersion(string region, string templateVersion)
        {
            return templateVersion;
        }

        /// <summary>
        /// Looks only at import jobs for the application that are in progress or queued; the
        /// sequence is compared as text ignoring case, so "1" does not match "0001".
        /// </summary>
        public bool IsAlreadyInQueue(string applicationName, string sequence)
        {
            JobQueue jobQueue = CreateJobQueue();
            var jobs = jobQueue.GetJobs(JobQueueType.Import, applicationName);
            foreach(var job in jobs)
            {
                JobQueue jq = (JobQueue)job;
                if(jq.Status == JobQueueStatus.InProgress || jq.Status == JobQueueStatus.InQueue)
                {
                    if (string.Compare(jq.DataModel.SubItemName, sequence, true) == 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a resource key describing the first failed check and null arguments; an empty
        /// key means the number is usable. Checks run in order: format (one to four digits),
        /// existing sequence, then pending import job. Example: "12" passes the format, is checked
        /// as sequence 12, then matched against queued jobs as the string "12".
        /// </summary>
        public KeyValuePair<string, string[]> ValidateSequenceNumber(string applicationName, string sequenceNumber)
        {
            if (!Regex.IsMatch(sequenceNumber, @"^[0-9]{1,4}$"))
            {
                return new KeyValuePair<string, string[]>("Import.SequenceNumber.NotValid", null);
            }

            var replaceSubmissionExists = false;
            if (int.TryParse(sequenceNumber, out int handlingNumber))
            {
                replaceSubmissionExists = IsSequenceExist(applicationName, handlingNumber);
            }

            if (replaceSubmissionExists)
            {
                return new KeyValuePair<string, string[]>("Import.SequenceNumber.AlreadyExist", null);
            }

            if (IsAlreadyInQueue(applicationName, sequenceNumber))
            {
                return new KeyValuePair<string, string[]>("Import.SequenceNumber.InProcess", null);
            }

            return new KeyValuePair<string, string[]>(string.Empty, null);
        }

        /// <summary>
        /// Returns true without checking when no region package or region DTD is found for the
        /// region and version; otherwise the region DTD decides and supplies the expected format
        /// text.
        /// </summary>
        public bool IsApplicationNameFormatValid(string applicationName, string region, string dtdVersion, out string validFormat, string seqNumber = null)
        {
            var isValid = true;
            validFormat = string.Empty;
            // Retrieve region DTD plugin mef package information according to selected item.
            var regionMefPackage = TrsApplication.Value.FindRegionMefPackage(region, dtdVersion) as IClientMefPackage;
            if (regionMefPackage?.EctdRegionDtd != null)
            {
                // Call region DTD Plugin's RegionApplicationIdValidator interface's IsValidApplicationId get format is valid or not.
                isValid = regionMefPackage.EctdRegionDtd.IsValidApplicationId(applicationName, out validFormat, seqNumber);
            }
            return isValid;
        }

        public bool IsEAEUApplication(string region, string dtdVersion)
        {
            var regionMefPackage = TrsApplication.Value.FindRegionMefPackage(region, dtdVersion) as IClientMefPackage;
            // Reads the DisableCheckboxCopyFolder key from the region package's own configuration
            // file; a missing key yields null.
            string conifgValue = regionMefPackage.Configuration.AppSettings.Settings["DisableCheckboxCopyFolder"]?.Value;
            var value = false;
            if (bool.TryParse(conifgValue, out value))
            {
                value = true;
            }

            return value;
        }

        // Check the folder 0000, 0001, 0002..
        public bool IsSequenceFolder(string folderName)
        {
            // Exactly four digits: "0001" matches, "001" and "00001" do not.
            Regex rx = new Regex(@"^[0-9]{4}$");
            bool isSeqFolder = rx.IsMatch(folderName);
            
            return isSeqFolder;
        }

        /// <summary>
        /// bool.TryParse accepts "true"/"false" in any case; a missing or other value falls back to
        /// the caller's default.
        /// </summary>
        public bool IsSetLeafFinalVisible(bool defaultValue)
        {
            var stringVal = ConfigurationManager.AppSettings[SetLeafFinalVisbleConfigName];
            if(bool.TryParse(stringVal, out bool bValue))
            {
                return bValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Assigns eleven import options from source to target; any other target properties are
        /// left as they were.
        /// </summary>
        public void CloneBatchImportOption(JobOptions source, JobOptions target)
        {
            target.DestinationApplicationName = source.DestinationApplicationName;
            target.Description = source.Description;
            target.DestinationSequenceNumber = source.DestinationSequenceNumber;
            target.CopyFolder = source.CopyFolder;
            target.CopyFile = source.CopyFile;

            target.BypassValidationFail = source.BypassValidationFail;
            target.SetFinalStatus = source.SetFinalStatus;
            target.Region = source.Region;
            target.RegionalDtdVersion = source.RegionalDtdVersion;
            target.RegionalXml = source.RegionalXml;
            target.GuidanceVersion = source.GuidanceVersion;


        }

        /* Get FilePath Length from Region Config */
        public int GetFilePathLengthLimit(string region, string dtdVersion)
        {
            // The limit stays 230 when region or version is empty, no package is found, or any
            // exception occurs (logged). Otherwise it is the framework's maximum href length for
            // "REGION version" plus 5, e.g. 200 becomes 205.
            int fpLimit = 230;
            if (string.IsNullOrEmpty(region) == false && string.IsNullOrEmpty(dtdVersion) == false)
            {
                try
                {
                    var regionMefPackage = TrsApplication.Value.FindRegionMefPackage(region, dtdVersion) as IClientMefPackage;
                    if (regionMefPackage != null)
                    {
                        var eCTDRegionDTD = regionMefPackage.EctdRegionDtd as ClientRegionDtd;
                        FrameworkCommon frameWorkCommon = eCTDRegionDTD?.RegionFrameworkCommon?.Invoke();
                        fpLimit = frameWorkCommon.GetMaxHrefLength(region + " " + eCTDRegionDTD.RegionDTDVersion) + 5;
                    }

                }
                catch (Exception)
                {
                    Log.Error($"Cannot get FilePathLength config '{region} {dtdVersion}'");
                }
            }

            return fpLimit;
        }

        public IEnumerable<string> GetElnerenVersions(string indexXmlPath)
        {
            var indexXml = LoadXmlDocument(indexXmlPath);
            // Passed on so the data processor can load further files referenced by the index
            // through the same DMS route.
            Func<string, XmlDocument> loadXmlDocumentByPath = elnerenPath =>
            {
                return LoadXmlDocument(elnerenPath);
            };
            var elnerenVersions = DataProcessor.Value.GetElnerenVersions(indexXml, indexXmlPath, loadXmlDocumentByPath);

            return elnerenVersions;
        }

        public string GetLastestValidElnerenVersion(string indexXmlPath)
        {
            var indexXml = LoadXmlDocument(indexXmlPath);

            if (indexXml == null)
                return null;

            Func<string, XmlDocument> loadXmlDocumentByPath = elnerenPath =>
            {
                return LoadXmlDocument(elnerenPath);
            };
            var elnerenVersions = DataProcessor.Value.GetElnerenVersions(indexXml, indexXmlPath, loadXmlDocumentByPath);
            // Versions are made distinct and tried from highest to lowest. The first one with an
            // installed ELNEREN package is returned. "" means none is installed, and null means the
            // index could not be loaded.
            elnerenVersions = elnerenVersions.Distinct().OrderByDescending(x=>x, new StringVersionNumberComparer<byte>());
            string latestVersion = string.Empty;
            foreach (var version in elnerenVersions)
            {
                var mefPackage = TrsApplication.Value.FindElnerenMefPackage(version);
                if (mefPackage != null)
                {
                    latestVersion = version;
                    break;
                }
            }

            return latestVersion;
        }

        /// <summary>
        /// Returns null when the index cannot be loaded; otherwise the version the data processor
        /// reads from the loaded index.
        /// </summary>
        public string GetIchVersion(string indexXmlPath)
        {
            var indexXml = LoadXmlDocument(indexXmlPath);
            if (indexXml == null)
                return null;

            var ichVersion = DataProcessor.Value.GetDtdVersion(indexXml);

            return ichVersion;
        }

        /// <summary>
        /// Treats the index as an EAEU dossier file: the version is parsed from the xmlns:doc
        /// namespace and the index path itself is passed as the regional file. The version string
        /// is also passed in the checksum position, so among several guidances only one whose
        /// schema checksum equals that string is singled out.
        /// </summary>
        public Dictionary<string, Tuple<string, string, string, bool>> GetRegionalInformationForDossierContent(string indexFileName)
        {
            Dictionary<string, Tuple<string, string, string, bool>> regionDtdDetailsMapping = new Dictionary<string, Tuple<string, string, string, bool>>();

            try
            {
                XmlDocument idxDoc = LoadXmlDocument(indexFileName);
                var regionName = "EAEU";
                var currentDtdVersion = string.Empty;

                if (idxDoc != null && idxDoc.DocumentElement != null && idxDoc.DocumentElement.Attributes != null && idxDoc.DocumentElement.Attributes[XmlnsAttributeName] != null)
                {
                    var xmlnsValue = idxDoc.DocumentElement.Attributes[XmlnsAttributeName].Value;
                    if(!string.IsNullOrEmpty(xmlnsValue))
                    {
                        // The version is everything after the first ":v", e.g. "urn:ns:v1.0.0"
                        // gives "1.0.0"; a namespace with an earlier ":v" is cut there instead.
                        int posit = xmlnsValue.IndexOf(":v");
                        if(posit > -1)
                        {
                            currentDtdVersion = xmlnsValue.Substring(posit+2);
                        }
                    }
                }
                // With no version found, this yields one "EAEU" entry with an empty version.
                regionDtdDetailsMapping = GetRegionalInformation(indexFileName, regionName, currentDtdVersion, currentDtdVersion);
                
            }
            catch (Exception ex)
            {
                Log.Error("Import: GetRegionalInformation: DetectDtdVersion", ex);
                Log.Error("Import: GetRegionalInformation: DetectDtdVersion:Source:: " + ex.Source);
                Log.Error("Import: GetRegionalInformation: DetectDtdVersion:StackTrace:: " + ex.StackTrace);

            }

            return regionDtdDetailsMapping;
        }

        /// <summary>
        /// True only when the root element's qualified name, prefix included, is exactly
        /// "doc:DrugRegistrationDocDossierContentDetails"; load failures and exceptions give false.
        /// </summary>
        public bool CheckElementContentDetails(string indexFilePath)
        {
            bool isValid = false;
            try
            {
                XmlDocument idxDoc = LoadXmlDocument(indexFilePath);
                if (idxDoc != null && idxDoc.DocumentElement != null && string.IsNullOrEmpty(idxDoc.DocumentElement.Name) == false)
                {
                    if (idxDoc.DocumentElement.Name == DossierContentDetailsName)
                    {
                        isValid = true;
                    }
                }
            }
            catch
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Uses the same xmlns:doc version parsing as GetRegionalInformationForDossierContent, then
        /// reads R022IndexName from the matching EAEU package configuration; a missing package,
        /// missing key or any exception gives an empty string.
        /// </summary>
        public string GetConfigR022IndexName(string indexFilePath)
        {
            string r022IndexName = string.Empty;

            try
            {
                XmlDocument idxDoc = LoadXmlDocument(indexFilePath);
                var regionName = "EAEU";
                var dtdVersion = string.Empty;

                if (idxDoc != null && idxDoc.DocumentElement != null && idxDoc.DocumentElement.Attributes != null && idxDoc.DocumentElement.Attributes[XmlnsAttributeName] != null)
                {
                    var xmlnsValue = idxDoc.DocumentElement.Attributes[XmlnsAttributeName].Value;
                    if (!string.IsNullOrEmpty(xmlnsValue))
                    {
                        int posit = xmlnsValue.IndexOf(":v");
                        if (posit > -1)
                        {
                            dtdVersion = xmlnsValue.Substring(posit + 2);
                        }
                    }
                }

                if(!string.IsNullOrEmpty(dtdVersion))
                {
                    if(TrsApplication.Value.FindRegionMefPackage(regionName, dtdVersion) is IClientMefPackage regionMefPackage)
                    {
                        var configValue= regionMefPackage?.Configuration?.AppSettings?.Settings["R022IndexName"]?.Value;
                        r022IndexName = string.IsNullOrEmpty(configValue)?"":configValue;
                    }
                }

            }
            catch
            {
                r022IndexName = string.Empty;
            }

            return r022IndexName;
        }


        /// <summary>
        /// Returns the path of the first file whose path ends with the R022IndexName configured for
        /// its EAEU version, or an empty string when none matches or an exception occurs.
        /// </summary>
        public string GetFullPathFromConfig(List<DmsFile> xmlFiles)
        {

            string fullPath = string.Empty;

            try
            {
                var regionName = "EAEU";
                // Declared outside the loop, so a file without a parsable namespace is checked
                // against the version taken from an earlier file.
                var dtdVersion = string.Empty;

                foreach (var xmlFile in xmlFiles)
                {
                    XmlDocument idxDoc = LoadXmlDocument(xmlFile.FullPath);
                    if (idxDoc != null && idxDoc.DocumentElement != null && idxDoc.DocumentElement.Attributes != null && idxDoc.DocumentElement.Attributes[XmlnsAttributeName] != null)
                    {
                        var xmlnsValue = idxDoc.DocumentElement.Attributes[XmlnsAttributeName].Value;
                        if (!string.IsNullOrEmpty(xmlnsValue))
                        {
                            int posit = xmlnsValue.IndexOf(":v");
                            if (posit > -1)
                            {
                                dtdVersion = xmlnsValue.Substring(posit + 2);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(dtdVersion))
                    {
                        if (TrsApplication.Value.FindRegionMefPackage(regionName, dtdVersion) is IClientMefPackage regionMefPackage)
                        {
                            var configValue = regionMefPackage?.Configuration?.AppSettings?.Settings["R022IndexName"]?.Value;
                            if (!string.IsNullOrEmpty(configValue) && xmlFile.FullPath.EndsWith(configValue))
                            {
                                fullPath = xmlFile.FullPath;
                                break;
                            }
                        }
                    }
                }

            }
            catch
            {
                fullPath = string.Empty;
            }

            return fullPath;
        }

        /// <summary>
        /// Get Dtd version in the index.xml
        /// </summary>
        private string GetDtdVersionFromXml(XmlNode xmlNode, List<string> dtdVersionKeywords)
        {
            // Depth-first, pre-order: an element's own attributes are checked before its children,
            // and the first non-empty value found in a child stops the search. Attribute names are
            // matched exactly, prefix and case included; text nodes and childless nodes without a
            // match give an empty string.
            if (xmlNode.NodeType == XmlNodeType.Text)
            {
                return String.Empty;
            }

            if (xmlNode.Attributes != null)
            {
                foreach (XmlAttribute attribute in xmlNode.Attributes)
                {
                    if (dtdVersionKeywords.Contains(attribute.Name))
                    {
                        return attribute.Value;
                    }
                }
            }

            if (!xmlNode.HasChildNodes)
            {
                return String.Empty;
            }

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                var fromChildNode = GetDtdVersionFromXml(childNode, dtdVersionKeywords);
                if (fromChildNode.Length > 0)
                {
                    return fromChildNode;
                }
            }
            return String.Empty;
        }
    }
}
