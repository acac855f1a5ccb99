using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Threading.Tasks;
using log4net;
using Unity;
using VELTATIA.TRS.API.Val.Plugin.Models;
using VELTATIA.TRS.Validation.Region.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.API.Core.Enums;
//Y
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Comparers;
using VELTATIA.TRS.WCF.DMS.Utilities;
using IRegionDTDInfo = VELTATIA.TRS.Common.Win.Interface.IRegionDTDInfo;

namespace VELTATIA.TRS.API.Val.Plugin.Business
{
    public class RegionLogic : BaseValLogic
    {
        private const string M1NodeName = "m1-administrative-information-and-prescribing-information";
        private const string XlinkAttributeName = "xlink:href";
        public const string RegionalFilePathKeyName = "RegionalFilePath";
        public const string RegionalDtdVersionKeyName = "DtdVersion";
        public const string RegionKeyName = "Region";

        private const string DossierContentDetailsName = "doc:DrugRegistrationDocDossierContentDetails";
        private const string XmlnsAttributeName = "xmlns:doc";

        private readonly List<string> _dtdVersionKeys = new List<string> { "dtd-version", "schema-version" };

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<ITrsApplication> GetClientMEFPackageFunc { get; set; }

        /// <summary>
        /// get a list of Supporting region DTD from Registered TrsApplications
        /// </summary>
        /// <returns>list of Supporting regions DTD</returns>
        public async Task<List<RegionViewModel>> GetSupportingRegionDTDList()
        {
            List<RegionViewModel> regionList = new List<RegionViewModel>();
            IValClientMefPackage clientMefPackage;
            string text = string.Empty;
            string startSequence = string.Empty;
            var trsApplication = GetClientMEFPackageFunc();
            // Outdated DTD versions are left out, and versions without a matching validation
            // package are skipped as well.
            foreach (var item in trsApplication.RegionDtdInfos.Where(t => !t.IsOutdatedDTD))
            {
                clientMefPackage = trsApplication.FindRegionMefPackage(item.RegionName, item.RegionDTDVersion) as IValClientMefPackage;
                if (clientMefPackage != null)
                {
                    text = string.Format("{0} {1}", item.RegionName.ToUpper(), item.RegionDTDVersion);
                    startSequence = clientMefPackage.EctdRegionDtd.StartSequence;
                    regionList.Add(new RegionViewModel()
                    {
                        Region = text,
                        StartSequence = startSequence,
                        RegionName = item.RegionName,
                        RegionDTDVersion = item.RegionDTDVersion
                    });
                }
            }

            return await Task.FromResult(regionList);
        }

        public async Task<Tuple<string, string, string, bool>> GetRegionalInformationFromBackbone(string indexXml)
        {
            Tuple<string, string, string, bool> result = null;
            try
            {
                string regionalFilePath = GetRegionalPathFromIndex(indexXml);
                regionalFilePath = Path.Canonicalize(regionalFilePath, true);

                XmlDocument regionXmlDocument = LoadXmlDocument(regionalFilePath);

                string checksum = GetDTDChecksum(regionalFilePath, regionXmlDocument);

                string regionalName = string.Empty;

                // An empty regional path leaves the result null, so callers may receive null
                // rather than the failure tuple.
                if (!string.IsNullOrEmpty(regionalFilePath))
                {
                    string dirName = Path.GetDirectoryName(regionalFilePath);
                    // The region is taken from the last folder name, which relies on the canonical
                    // path using the alternate separator; without one, the region stays empty.
                    int j = dirName.LastIndexOf(Path.AltDirectorySeparatorChar);
                    string defaultDtdVersion = string.Empty;
                    if ((j >= 0) && (j < dirName.Length))
                    {
                        regionalName = dirName.Substring(j + 1).ToUpper();
                    }

                    string regionalFileName = Path.GetFileNameWithoutExtension(regionalFilePath);
                    // When the file name does not start with the folder-derived region, the text
                    // before the first hyphen takes over; for "us-regional" the region becomes
                    // "US".
                    if (!string.IsNullOrEmpty(regionalFileName) && !string.IsNullOrEmpty(regionalName) && 
                        !regionalFileName.StartsWith(regionalName.ToLower()))
                    {
                        int index = regionalFileName.IndexOf("-");
                        // A hyphen at position zero or none at all leaves the folder-derived
                        // region unchanged.
                        if (index > 0)
                        {
                            regionalName = regionalFileName.Substring(0, index).ToUpper();
                        }
                    }

                    if (regionXmlDocument != null && regionXmlDocument.DocumentElement != null)
                    {
                        defaultDtdVersion = GetDtdVersionFromXml(regionXmlDocument.DocumentElement, _dtdVersionKeys);
                    }

                    result = GetRegionalInformation(regionalFilePath, regionalName, defaultDtdVersion, checksum);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // Any failure is reported as an unsupported region, with the original index path
                // in place of the regional file path.
                result = Tuple.Create(string.Empty, string.Empty, indexXml, false);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Get regional information from dtd services
        /// </summary>
        /// <param name="regionFilePath">xml path</param>
        /// <param name="regionName">eu</param>
        /// <param name="defaultDtdVersion">version 1.4</param>
        /// <returns>Tuple<regionName, DtdVersion, regionFilePath, isSupportingRegion></returns>
        public Tuple<string, string, string, bool> GetRegionalInformation(string regionFilePath, string regionName, string defaultDtdVersion, string dtdChecksum)
        {
            Tuple<string, string, string, bool> result = null;

            // An empty version means nothing could be read from the regional file, so the region
            // is returned with an empty version and marked as not supported.
            if (!string.IsNullOrEmpty(defaultDtdVersion))
            {
                // get all possible region dtd version
                var regionList = GetClientMEFPackageFunc().RegionDtdInfos.Where(t => t.RegionName.Equals(regionName, StringComparison.InvariantCultureIgnoreCase) && t.DTDSchemaVersion == defaultDtdVersion).OrderByDescending(r => r.GuidanceNumber).ToArray();
                // get default dtd version
                defaultDtdVersion = regionList.FirstOrDefault(r => r.DefaultDTDRegion)?.RegionDTDVersion;
                if (string.IsNullOrEmpty(defaultDtdVersion))
                {
                    // With no entry marked as default, the first entry after the descending
                    // guidance sort wins, so the highest guidance number becomes the default.
                    defaultDtdVersion = regionList.FirstOrDefault()?.RegionDTDVersion ?? defaultDtdVersion;
                }

                // Checksum matching only narrows the list when several entries share the same
                // schema version; with one entry it is returned as is, whatever its checksum.
                if (regionList.Count() > 1 && !string.IsNullOrEmpty(dtdChecksum))
                {
                    var validRegionDtdInfo = regionList.FirstOrDefault(t => t.DTDSchemaChecksum?.ToUpper() == dtdChecksum.ToUpper());
                    if (validRegionDtdInfo != null)
                    {
                        defaultDtdVersion = validRegionDtdInfo.RegionDTDVersion;
                        // Replacing the list with the single match makes the loop below return
                        // exactly that entry, flagged true.
                        regionList = new List<IRegionDTDInfo>() { validRegionDtdInfo }.ToArray();
                    }
                }

                var comparer = new StringVersionNumberComparer<string>();
                foreach (var item in regionList)
                {
                    // The flag is true only for the entry whose version equals the chosen default,
                    // so at most one version string is marked as the supporting one.
                    var regionalInformation = Tuple.Create(regionName, item.RegionDTDVersion, regionFilePath, (defaultDtdVersion == item.RegionDTDVersion) ? true : false);

                    // Keeps the highest RegionDTDVersion by version-number comparison, not by
                    // guidance order; for example with "3.0.1" and "3.0.4" the result is "3.0.4"
                    // even if its flag is false.
                    if (result == null || comparer.Compare(item.RegionDTDVersion, result.Item2) > 0)
                    {
                        result = regionalInformation;
                    }
                }
            }
            else
            {
                result = Tuple.Create(regionName, string.Empty, regionFilePath, false);
            }


            return result;
        }

        public XmlDocument LoadXmlDocument(string indexXmlPath)
        {
            // The volume lookup and the substring below expect backslash separators, so the path
            // is normalised first.
            indexXmlPath = indexXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            DmsVolume dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(indexXmlPath);

            if (dmsVolume != null)
            {
                if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume, null))
                {
                    string xmlExtension = Path.GetExtension(indexXmlPath).Replace(".", "");
                    string volumeName = dmsVolume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    int index = indexXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).IndexOf(volumeName);
                    // Assumes the volume name occurs in the path; if it does not, IndexOf gives -1
                    // and the relative path starts one character short of the volume name length.
                    string pathRelativeToVolume = indexXmlPath.Substring(index + dmsVolume.Name.Length);

                    using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                    {
                        DmsFile dmsFile = repository.VolumeGetDmsFileFromPath(dmsVolume, pathRelativeToVolume, xmlExtension);
                        using (TempFile tempFile = new TempFile())
                        {
                            string fileName = tempFile.FullName;
                            // The temporary file gets the source extension so that the downloaded
                            // copy keeps the same type.
                            if (!fileName.EndsWith("." + xmlExtension))
                            {
                                fileName = fileName + "." + xmlExtension;
                            }

                            try
                            {
                                // Download failures are swallowed and reported as null, the same
                                // as a missing volume or a failed login.
                                repository.FileGetFileWithContentType(dmsFile, xmlExtension, fileName, repository.FileGetChecksumNoContentype(dmsFile));

                            }
                            catch
                            {
                                return null;
                            }

                            XmlDocument xmlDocument = new XmlDocument();
                            try
                            {
                                // With no resolver, the DOCTYPE and external entities are not
                                // fetched during load, so the DTD is located separately in
                                // GetDTDChecksum.
                                xmlDocument.XmlResolver = null;
                                xmlDocument.Load(fileName);
                            }
                            catch (Exception)
                            {
                                return null;
                            }

                            return xmlDocument;
                        }
                    }
                }
            }

            return null;
        }

        public string GetDTDChecksum(string xmlFileName, XmlDocument xmlDoc)
        {
            try
            {
                var dt = xmlDoc.DocumentType;
                if (dt != null)
                {
                    var relativeSysId = dt.SystemId;

                    // The DOCTYPE system id is relative to the XML file, so it is combined with
                    // that file's folder and then resolved.
                    var dtdPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(xmlFileName), relativeSysId);
                    dtdPath = Path.ResolveRelativePaths(dtdPath);
                    DmsVolume dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(dtdPath);
                    if (dmsVolume == null)
                    {
                        return string.Empty;
                    }
                    if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume, null))
                    {
                        string xmlExtension = System.IO.Path.GetExtension(dtdPath).Replace(".", "");
                        string volumeName = dmsVolume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        string debugFullPath = dtdPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                        using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                        {
                            try
                            {
                                string path = null;
                                string tempName = null;

                                // SplitFullName fills in the path inside the volume; the trailing
                                // separator is trimmed before lookup.
                                if (repository.SplitFullName(debugFullPath, out path, out volumeName, out tempName))
                                {
                                    tempName = tempName.TrimEnd(Path.DirectorySeparatorChar);

                                    var dmsFile = repository.VolumeGetDmsFileFromPath(dmsVolume, tempName, xmlExtension);
                                    if (dmsFile == null)
                                    {
                                        // A missing DTD file gives null here, while other failures
                                        // give an empty string; callers treat both as no checksum.
                                        return null;
                                    }

                                    return repository.FileGetChecksumNoContentype(dmsFile);
                                }
                            }
                            catch(Exception ex)
                            {
                                Log.Error("GetDTDChecksum: Error with DmsFile", ex);
                                return string.Empty;
                            }
                        }
                    }
                    return string.Empty;
                }
            }
            catch(Exception e)
            {
                Log.Error("GetDTDChecksum: Error to get dmsVolume or Login Dms", e);
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// read regional path from index.xml M1 node
        /// </summary>
        /// <param name="indexFilePath">index.xml path</param>
        /// <returns></returns>
        public string GetRegionalPathFromIndex(string indexFilePath)
        {
            string regionalFilePath = string.Empty;
            XmlDocument document = LoadXmlDocument(indexFilePath);
            if (document != null && document.DocumentElement != null)
            {
                // Only the first leaf under the M1 node is used as the regional file.
                XmlNode m1Node = document.DocumentElement.SelectSingleNode($"{M1NodeName}/leaf");
                if (m1Node?.Attributes != null && m1Node.Attributes[XlinkAttributeName] != null)
                {
                    var relativePath = m1Node.Attributes[XlinkAttributeName].Value;
                    // The href is relative to the index file's folder.
                    regionalFilePath = Path.Combine(Path.GetDirectoryName(indexFilePath), relativePath);
                }
            }

            return regionalFilePath;
        }

        private string GetDtdVersionFromXml(XmlNode xmlNode, List<string> dtdVersionKeywords)
        {
            // Searches depth-first, attributes before children, and returns the first value of a
            // matching attribute; an empty match value is skipped when found in a child.
            if (xmlNode.NodeType == XmlNodeType.Text || xmlNode.Attributes == null)
            {
                return string.Empty;
            }
           
            // get dtd info from attribute
            foreach (XmlAttribute attribute in xmlNode.Attributes)
            {
                if (dtdVersionKeywords.Contains(attribute.Name))
                {
                    return attribute.Value;
                }
            }

            if (!xmlNode.HasChildNodes)
            {
                return string.Empty;
            }

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                var dtdVersion = GetDtdVersionFromXml(node, dtdVersionKeywords);
                if (dtdVersion.Length > 0)
                {
                    return dtdVersion;
                }
            }

            return string.Empty;
        }

        public async Task<(bool, string)> CheckElementContentDetails(string indexFilePath)
        {
            try
            {
                XmlDocument xmlDocument = null;
                try
                {
                    xmlDocument = LoadXmlDocument(indexFilePath);
                }
                catch
                {
                    xmlDocument = null;
                }

                if (xmlDocument != null && xmlDocument.DocumentElement != null && !string.IsNullOrEmpty(xmlDocument.DocumentElement.Name))
                {

                    if (xmlDocument.DocumentElement.Name == DossierContentDetailsName)
                    {
                        return await Task.FromResult((true, indexFilePath));
                    }
                }
                else
                {
                    // Expects backslash separators; with none, lastIndex is -1 and the folder part
                    // becomes empty.
                    var lastIndex = indexFilePath.LastIndexOf('\\');
                    string validateIndexFileInPath = indexFilePath.Substring(0, lastIndex + 1);

                    // Tries the fixed regional file names in order before falling back to scanning
                    // the folder.
                    string regionalFilePath = validateIndexFileInPath + "index-r-022.xml";

                    try
                    {
                        xmlDocument = LoadXmlDocument(regionalFilePath);
                    }
                    catch
                    {
                        xmlDocument = null;
                    }

                    if (xmlDocument == null)
                    {
                        regionalFilePath = validateIndexFileInPath + "r022.xml";
                        try
                        {
                            xmlDocument = LoadXmlDocument(regionalFilePath);
                        }
                        catch
                        {
                            xmlDocument = null;
                        }
                    }


                    if (xmlDocument != null && xmlDocument.DocumentElement != null && !string.IsNullOrEmpty(xmlDocument.DocumentElement.Name))
                    {
                        if (xmlDocument.DocumentElement.Name == DossierContentDetailsName)
                        {
                            return await Task.FromResult((true, regionalFilePath));

                        }
                    }
                    else
                    {
                        // The folder scan runs only when neither fixed file could be loaded; a
                        // loaded file with another root element ends the search with false.
                        regionalFilePath = GetFullPath(validateIndexFileInPath);
                        if (!string.IsNullOrEmpty(regionalFilePath))
                        {
                            xmlDocument = LoadXmlDocument(regionalFilePath);
                            if (xmlDocument != null && xmlDocument.DocumentElement != null && !string.IsNullOrEmpty(xmlDocument.DocumentElement.Name))
                            {
                                if (xmlDocument.DocumentElement.Name == DossierContentDetailsName)
                                {
                                    return await Task.FromResult((true, regionalFilePath));
                                }
                            }
                        }
                    }

                }

            }
            catch
            {
                return await Task.FromResult((false, indexFilePath));
            }

            return await Task.FromResult((false, indexFilePath));
        }

        #region For Dossier Content Details
        /// <summary>
        /// Get regional information from dtd services
        /// </summary>
        /// <param name="indexXml">xml path</param>
        /// <returns>Tuple<regionName, DtdVersion, regionFilePath, isSupportingRegion></returns>
        public async Task<Tuple<string, string, string, bool>> GetRegionalInformationForDossierContent(string indexXml)
        {
            Tuple<string, string, string, bool> result = null;
            try
            {
                XmlDocument xmlDocument = LoadXmlDocument(indexXml);
                // This dossier format always maps to the EAEU region; the region is not derived
                // from the folder name here.
                string regionalName = "EAEU";

                //Get version
                string defaultDtdVersion = string.Empty;

                if (xmlDocument != null && xmlDocument.DocumentElement != null)
                {
                    XmlElement rootElement = xmlDocument.DocumentElement;
                    if (rootElement.Attributes != null && rootElement.Attributes[XmlnsAttributeName] != null)
                    {
                        var xmlns = rootElement.Attributes[XmlnsAttributeName].Value;
                        if (!string.IsNullOrEmpty(xmlns))
                        {
                            // The version is everything after the first ":v" in the namespace
                            // value; for a value ending in ":v1.2" it yields "1.2".
                            var indexVersion = xmlns.IndexOf(":v");
                            if (indexVersion > -1)
                            {
                                defaultDtdVersion = xmlns.Substring(indexVersion + 2);
                            }
                        }
                    }
                }

                // The version string is also passed as the checksum, so when several entries share
                // this version the match is against DTDSchemaChecksum using that same text.
                result = GetRegionalInformation(indexXml, regionalName, defaultDtdVersion, defaultDtdVersion);

            }
            catch (Exception ex)
            {
                Log.Error(ex);

                result = Tuple.Create(string.Empty, string.Empty, indexXml, false);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        ///  Get the dossier content index file path in the folder
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public string GetFullPath(string folderName)
        {
            var dossierR022IndexFile = string.Empty;
            try
            {
                if (System.IO.Path.IsPathRooted(folderName))
                {
                    // Rooted local paths are converted to a network path before the volume lookup.
                    folderName = new FileSystemUtil().ConvertToNetworkPath(folderName);
                }
                var folder = GetFolder(folderName);
                if (folder == null)
                {
                    return dossierR022IndexFile;
                }
                using (var repository = ServiceHelper.GetDmsMetaRepository())
                {
                    var folderContent = repository.FolderGetChildren(folder);
                    if (folderContent != null && folderContent.Count > 0)
                    {
                        var data = folderContent.Where(x => x is DmsFile)?.Cast<DmsFile>();
                        if (data != null && data.Count() > 0)
                        {
                            // Only files with content type "xml" are candidates; each is loaded
                            // and checked in turn.
                            var xmlFiles = data.Where(x => x.ContentType == "xml")?.ToList();
                            if (xmlFiles != null && xmlFiles.Count > 0)
                            {
                                dossierR022IndexFile = GetFullPathFromConfig(xmlFiles);
                            }
                        }
                    }
                }

                return dossierR022IndexFile;

            }
            catch
            {
                return string.Empty;
            }

        }

        public DmsFolder GetFolder(string fullPath)
        {
            try
            {
                var dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(fullPath);
                if (dmsVolume == null)
                {
                    return null;
                }

                string volumeName = dmsVolume.Name.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).ToLower();
                // Matching is case-insensitive here, unlike LoadXmlDocument, because both sides
                // are lowered before IndexOf.
                var index = fullPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).ToLower().IndexOf(volumeName, StringComparison.Ordinal);

                using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                {
                    // return the folder on the same volume
                    return repository.VolumeGetDmsFolder(dmsVolume, fullPath.Substring(index + dmsVolume.Name.Length));
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetFolder eating exception: ", e);
                }
            }
            return null;
        }

        public string GetFullPathFromConfig(List<DmsFile> xmlFiles)
        {
            string fullPath = string.Empty;
            try
            {
                var regionalName = "EAEU";
                string defaultDtdVersion = string.Empty;

                foreach (var item in xmlFiles)
                {
                    XmlDocument xmlDocument = LoadXmlDocument(item.FullPath);
                    if (xmlDocument != null && xmlDocument.DocumentElement != null)
                    {
                        XmlElement rootElement = xmlDocument.DocumentElement;
                        if (rootElement.Attributes != null && rootElement.Attributes[XmlnsAttributeName] != null)
                        {
                            var xmlns = rootElement.Attributes[XmlnsAttributeName].Value;
                            if (!string.IsNullOrEmpty(xmlns))
                            {
                                var indexVersion = xmlns.IndexOf(":v");
                                if (indexVersion > -1)
                                {
                                    defaultDtdVersion = xmlns.Substring(indexVersion + 2);
                                }
                            }
                        }
                    }

                    // The version carries over from the previous file when the current one has no
                    // namespace version, so a later file may be matched with an earlier file's
                    // version.
                    if (string.IsNullOrEmpty(defaultDtdVersion))
                    {
                        continue;
                    }

                    var trsApplication = GetClientMEFPackageFunc();
                    var clientMefPackage = trsApplication.FindRegionMefPackage(regionalName, defaultDtdVersion) as IValClientMefPackage;

                    if (clientMefPackage != null)
                    {
                        var dosR022name = clientMefPackage.Configuration?.AppSettings?.Settings["R022IndexName"]?.Value;
                        // The configured R022IndexName must be a suffix of the full path; the
                        // first match ends the search.
                        if (!string.IsNullOrEmpty(dosR022name) && item.FullPath.EndsWith(dosR022name))
                        {
                            fullPath = item.FullPath;
                            break;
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
        #endregion
        /// <summary>
        /// Get regional information from dtd services
        /// </summary>
        /// <param name="regionFilePath">xml path</param>
        /// <param name="regionName">eu</param>
        /// <param name="defaultDtdVersion">version 1.4</param>
        /// <returns>Tuple<regionName, DtdVersion, regionFilePath, isSupportingRegion></returns>
        public Dictionary<string, Tuple<string, string, string, bool>> GetRegionalInformation2(string regionFilePath, string regionName, string defaultDtdVersion, string dtdChecksum)
        {
            // Regional File Path Key
            // Value = (Region Name - DTD Version - File Path - Is Default File Path)
            var result = new Dictionary<string, Tuple<string, string, string, bool>>();
            if (!string.IsNullOrEmpty(defaultDtdVersion))
            {
                // get all possible region dtd version
                var regionList = TrsApplication.Value.RegionDtdInfos.Where(t => t.RegionName.Equals(regionName, StringComparison.InvariantCultureIgnoreCase) && t.DTDSchemaVersion == defaultDtdVersion).OrderByDescending(r => r.GuidanceNumber).ToArray();
                // get default dtd version
                var defaultRegionDtdInfo = regionList.FirstOrDefault(r => r.DefaultDTDRegion);
                // Same selection as GetRegionalInformation, but every candidate version is
                // returned instead of only the highest.
                defaultDtdVersion = defaultRegionDtdInfo?.RegionDTDVersion;
                if (string.IsNullOrEmpty(defaultDtdVersion))
                {
                    defaultDtdVersion = regionList.FirstOrDefault()?.RegionDTDVersion ?? defaultDtdVersion;
                }

                if (regionList.Count() > 1 && !string.IsNullOrEmpty(dtdChecksum))
                {
                    var validRegionDtdInfo = regionList.FirstOrDefault(t => t.DTDSchemaChecksum?.ToUpper() == dtdChecksum.ToUpper());
                    if (validRegionDtdInfo != null)
                    {
                        defaultDtdVersion = validRegionDtdInfo.RegionDTDVersion;
                        regionList = new List<IRegionDTDInfo>() { validRegionDtdInfo }.ToArray();
                    }
                }
                
                foreach (var item in regionList)
                {
                    var regionalInformation = Tuple.Create(regionName, item.RegionDTDVersion, regionFilePath, (defaultDtdVersion == item.RegionDTDVersion) ? true : false);

                    // Keys are region name plus version; two entries with the same version would
                    // make Add throw.
                    result.Add(regionName + " " + item.RegionDTDVersion, regionalInformation);
                }
            }
            else
            {
                // A null region name becomes an empty key since dictionary keys cannot be null.
                result.Add(regionName ?? "", Tuple.Create(regionName, string.Empty, regionFilePath, false));
            }


            return result;
        }
    }
}
