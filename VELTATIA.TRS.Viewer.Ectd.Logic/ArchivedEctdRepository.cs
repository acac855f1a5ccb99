/*
 * Reads archived eCTD submission backbones and ELNEREN study files from a DMS. It keeps copies in
 * a cache location, either a local folder or a DMS path chosen by CacheConfiguration, and holds
 * parsed XML in a named cache manager. GetIchSource and GetRegionSource compare a submission's
 * last modified and last cached dates, refresh the stored copy when it is older, and parse it
 * through GetXmlDocument, which tries memory, then the stored copy, then the DMS. GetIchSource
 * then expands each versioned leaf of the ICH backbone in parallel, using GetElnerenSource and
 * GetElnerenValidValuesConfig, and appends an elneren-content-holder to the leaf. DMS access uses
 * the credential given to the constructor or one derived from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Ectd.ELNEREN.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    using ELNEREN = VELTATIA.TRS.Viewer.Ectd.Entity.ELNEREN;

    /// <summary>
    /// Provides the archived ectd dossier files access.
    /// </summary>
    public class ArchivedEctdRepository : IEctdRepository
    {
        /// <summary>
        /// One logger for every instance, named after this class; subclasses reach it through the
        /// Log property.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region ivs

        /// <summary>
        /// Credential passed to the DmsAccessUtil calls in this class, and the base for the
        /// cache-location credential built in GetXmlDocument; it is stored as given, with no null
        /// check.
        /// </summary>
        protected DmsCredential _credential;
        protected ILog Log
        {
            get { return _log; }
        }

		#endregion ivs

		#region ctor
		/// <summary>
        /// initialize
        /// </summary>
        /// <param name="dmsCredential">the credential of DMS access</param>
        public ArchivedEctdRepository(DmsCredential dmsCredential)
        {
            _credential = dmsCredential;
        }
		#endregion ctor

		#region private funcs
		/// <summary>
		/// Builds the util\style folder beside the ELNEREN file from its path up to the application
		/// name, or returns an empty string on any failure.
		/// </summary>
		private string GetSourceDirectory(Submission submission, string elnerenFileUncPath, string applicationName, string sequenceNumber)
        {
            try
            {

                string directory=string.Empty;
                // NonHierarchyStructure is nullable and null counts as hierarchical; in the
                // non-hierarchy layout the path has no sequence folder, so the style folder sits
                // directly under the application folder.
                if (submission.Dossier.Repository.NonHierarchyStructure != null && (bool)submission.Dossier.Repository.NonHierarchyStructure)
                {
                    if (elnerenFileUncPath.IndexOf("\\" + applicationName) > 0)
                    {
                        directory = elnerenFileUncPath.Substring(0, elnerenFileUncPath.IndexOf("\\" + applicationName)) + "\\";
                        directory = directory + applicationName + "\\util\\style\\";
                    }
                    else
                    {
                        directory = submission.SubmissionPath;
                        directory += "\\util\\style\\";

                    }
                    return directory;
                }
               
                // Related submissions take the primary submission's sequence number and
                // application name, so they share the primary's style folder. A submission that is
                // not a UsSubmission leaves sub null, and the resulting exception ends in the
                // catch, which returns an empty string.
                if (submission.GroupedSubmissionType == GroupedSubmissionType.RelatedSubmission)
                {
                    var sub = submission as UsSubmission;
                    sequenceNumber = sub.PrimarySubmission.SequenceNumber;
                    applicationName = sub.PrimarySubmission.ApplicationName;
                    directory = elnerenFileUncPath.Substring(0, elnerenFileUncPath.IndexOf("\\" + applicationName)) + "\\";
                    directory = directory + applicationName + "\\" + sequenceNumber + "\\util\\style\\";
                }

                else
                {
                    directory = elnerenFileUncPath.Substring(0, elnerenFileUncPath.IndexOf("\\" + applicationName)) + "\\";
                    directory = directory + applicationName + "\\" + sequenceNumber + "\\util\\style\\";
                }

                return directory;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Applies the hierarchical folder rule of GetSourceDirectory to the local cache path
        /// instead of the UNC path, with no non-hierarchy case; any failure, such as an application
        /// name missing from the path, yields an empty string.
        /// </summary>
        private string GetCacheDirectory(Submission submission, string elnerenFileVdLocalPath, string applicationName, string sequenceNumber)
        {
            try
            {
                string directory = string.Empty;

                if (submission.GroupedSubmissionType == GroupedSubmissionType.RelatedSubmission)
                {
                    var sub = submission as UsSubmission;
                    sequenceNumber = sub.PrimarySubmission.SequenceNumber;
                    applicationName = sub.PrimarySubmission.ApplicationName;
                    directory = elnerenFileVdLocalPath.Substring(0, elnerenFileVdLocalPath.IndexOf("\\" + applicationName)) + "\\";
                    directory = directory + applicationName + "\\" + sequenceNumber + "\\util\\style\\";
                }
                else
                {
                    directory = elnerenFileVdLocalPath.Substring(0, elnerenFileVdLocalPath.IndexOf("\\" + applicationName)) + "\\";
                    directory = directory + applicationName + "\\" + sequenceNumber + "\\util\\style\\";
                }

                return directory;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Loads valid-values for the ELNEREN, first from the cache manager, then from the DMS, then
        /// from the bundled config file; returns null on any failure.
        /// </summary>
        private IElnerenValidValuesConfig GetElnerenValidValuesConfig(Submission submission, ELNEREN elneren)
        {
            try
            {

                // Names come from the ELNEREN's own submission, while the layout flag and the
                // related-submission redirection come from the submission argument.
                var applicationName = elneren.Submission.ApplicationName;
                var sequenceNumber = elneren.Submission.SequenceNumber;
                string cacheDirectory = GetSourceDirectory(submission, elneren.FullPath, applicationName, sequenceNumber);
                string cacheFile = cacheDirectory + "valid-values.xml";

                // In the non-hierarchy layout the same string serves as cache key and DMS path,
                // and it has no .xml extension.
                if (submission.Dossier.Repository.NonHierarchyStructure != null && (bool)submission.Dossier.Repository.NonHierarchyStructure)
                {
                    cacheFile = cacheDirectory + "valid-values";
                }


                ICacheManager cacheManager = GetCacheManager();
                var valueXDocument = cacheManager.GetData(cacheFile);
                // On a cache miss the DMS copy is tried. A null result or any exception falls back
                // to the bundled valid-values.xml, and cacheFile is reassigned, so the document is
                // stored under the bundled path rather than the DMS key.
                if (valueXDocument == null)
                {
                    try
                    {
                        valueXDocument = DmsAccessUtil.GetDmsFileContentInXml(cacheFile, _credential);
                        if (valueXDocument == null)
                        {
                            cacheFile = TemplatePath.EctdConfigsPath + @"\ELNEREN\valid-values.xml";
                            valueXDocument = XDocument.Load(cacheFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        cacheFile = TemplatePath.EctdConfigsPath + @"\ELNEREN\valid-values.xml";
                        valueXDocument = XDocument.Load(cacheFile);
                        Log.Info("GetElnerenValidValuesConfig: ", ex);
                    }
                    cacheManager.AddOrUpdate(cacheFile, valueXDocument);

                }


                // The container builds the config from the loaded document. If the bundled file
                // also fails to load or resolution fails, the outer catch returns null, and
                // GetIchSource then writes raw tag names.
                return DIContainerAccess.Instance.Resolve<IElnerenValidValuesConfig>(new List<object>() { valueXDocument });

            }
            catch
            {
                return null;
            }
        }

        #endregion private funcs

        #region IectdRepository implemenation
        ///<inheritdoc cref="IEctdRepository.GetIchSource"/>
        public virtual object GetIchSource(Submission submission, EctdApplication application)
        {
			#region local variables
			XDocument xmlDocument = new XDocument();
            try
            {
                // DMS path and cache path share the backbone's relative path and differ only in
                // their root.
                string dmsFilePath = submission.SubmissionPath + "\\" + submission.IchBackboneFilePath;
                string cachedFilePath = submission.SubmissionVdLocalPath + "\\" + submission.IchBackboneFilePath;

                // True when the submission changed after it was last cached: the stored copy is
                // then refreshed first and the in-memory entry is bypassed, because useCache is
                // passed as the negation. Equal dates count as cached.
                var shouldBeCached = IsNotCachedSubmission(submission);

                if (shouldBeCached)
                {
                    DownloadDmsFileToCacheLocation(dmsFilePath, cachedFilePath, _credential, submission.IndexObjectId);
                }
                xmlDocument = (GetXmlDocument(cachedFilePath, dmsFilePath,
                    !shouldBeCached, submission.LastModifiedDate.ToString(), submission.IndexObjectId) as XDocument);

                // Dossier caching only needs the raw backbone, so the ELNEREN expansion below is
                // skipped.
                if (application.CachingDossier)
                {
                    return xmlDocument;
                }

                // When the stored copy was not refreshed in this call, a backbone with a
                // node-extension whose title starts with the novel-excipient prefix triggers a
                // checksum comparison between the DMS file and the stored copy. A mismatch
                // downloads and reloads the file past the memory cache; if neither file is found,
                // both checksums stay empty and nothing reloads.
                if (!shouldBeCached)
                {
                    var nodeExtension = xmlDocument?.Root.Descendants()
                        .FirstOrDefault(e => e.Name == "node-extension" && e.Elements().Any(a => a.Name.LocalName == "title" && a.Value.StartsWith("novel-excipient: ")));

                    if (nodeExtension != null)
                    {
                        var file = DmsAccessUtil.GetFile(dmsFilePath, _credential, submission.IndexObjectId);

                        string dmsCheckSum = string.Empty;
                        if (file != null)
                            dmsCheckSum = DmsAccessUtil.GetFileCheckSum(file._dmsFile, _credential, null);

                        string cachedCheckSum = string.Empty;
                        // The stored copy's checksum is read from wherever
                        // DownloadDmsFileToCacheLocation writes it, the DMS cache location or the
                        // local file.
                        if (CacheConfiguration.Instance.IsDMSCachePath())
                        {
                            var cachedfile = DmsAccessUtil.GetFile(cachedFilePath, _credential, submission.IndexObjectId);
                            if (cachedfile != null)
                                cachedCheckSum = DmsAccessUtil.GetFileCheckSum(cachedfile._dmsFile, _credential, null);
                        }
                        else
                            cachedCheckSum = DmsAccessUtil.GetLocalFileCheckSum(cachedFilePath);

                        if (dmsCheckSum != cachedCheckSum)
                        {
                            DownloadDmsFileToCacheLocation(dmsFilePath, cachedFilePath, _credential, submission.IndexObjectId);

                            xmlDocument = (GetXmlDocument(cachedFilePath, dmsFilePath, false,
                                submission.LastModifiedDate.ToString(), submission.IndexObjectId) as XDocument);
                        }
                    }
                }

                // Candidate leaves have a non-empty version and no elneren-content-holder child,
                // so leaves blanked or expanded by an earlier pass are skipped. A null document
                // fails here, the outer catch logs it, and null is returned.
                List<XElement> nodeExtensionsList = xmlDocument.Root.Descendants("leaf").Where(l => l.Attribute("version") != null && !string.IsNullOrEmpty(l.Attribute("version").Value) && l.Element("elneren-content-holder") == null).ToList();

                if (nodeExtensionsList == null || nodeExtensionsList.Count == 0)
                    return xmlDocument;
                // Leaves are expanded concurrently. Each iteration swallows its own exceptions, so
                // one bad leaf does not stop the others, and it keeps any changes made before it
                // failed.
                Parallel.ForEach(nodeExtensionsList, leaf =>
                {
                    try
                    {
                        ELNEREN elnerenObject = new ELNEREN(submission, false);
                        // Matched by a local name containing href, so any prefixed href is
                        // accepted; it is recorded under xlink:href regardless of the prefix.
                        var hrefAttribute = leaf.Attributes().FirstOrDefault(a => a.Name.LocalName.IndexOf("href") >= 0);
                        if (hrefAttribute == null || string.IsNullOrEmpty(hrefAttribute.Value))
                        {
                            // Clearing version marks the leaf as not an ELNEREN, so later passes skip
                            // it.
                            leaf.Attribute("version").Value = "";
                            return;
                        }
                        elnerenObject.EctdAttributes.Add("xlink:href", hrefAttribute.Value);
                        // The attribute name is compared ignoring case, and a checksum is passed
                        // on only when present and non-empty.
                        var checksumAttr = leaf.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("checksum", StringComparison.InvariantCultureIgnoreCase));
                        if (checksumAttr != null && !string.IsNullOrEmpty(checksumAttr.Value))
                            elnerenObject.EctdAttributes.Add("checksum", checksumAttr.Value);

                        XDocument xDoc = GetElnerenSource(elnerenObject) as XDocument;

                        // The leaf gets the same treatment as one without an href when no ELNEREN
                        // document could be read.
                        if (xDoc == null)
                        {
                            leaf.Attribute("version").Value = "";
                            return;
                        }


                        var elnerenContentHolder = new XElement("elneren-content-holder");
                        string version = Util.GetAttributeValueInXmlNode(xDoc.Root, "dtd-version");
                        XAttribute dtdVersionAttr = leaf.Attribute("version");
                        // The leaf's version now holds the ELNEREN's dtd-version instead of the
                        // backbone value.
                        dtdVersionAttr.Value = version;


                        // Runs once per leaf, so each leaf goes through the valid-values cache
                        // lookup; a null config means tag names are written as they are.
                        IElnerenValidValuesConfig validConfig = GetElnerenValidValuesConfig(submission, elnerenObject);
                        var fileTagNodes = xDoc.Root.Descendants("file-tag");
                        var fileTagVlues = "";

                        // Duplicate names collapse: tags a, b, a give "a,b". With a config, each
                        // distinct name is mapped through GetValidFileTag and written as
                        // Name:Title, for example "a:Alpha,b:Beta".
                        if (validConfig == null)
                        {
                            fileTagVlues = string.Join(",", fileTagNodes?.Select(f => f?.Attribute("name")?.Value).Distinct().ToArray());
                        }
                        else
                        {

                            List<ElnerenFileTag> fileTags = fileTagNodes?.Select(f => f?.Attribute("name")?.Value).Distinct().Select(v => validConfig.GetValidFileTag(v)).ToList();
                            fileTagVlues = string.Join(",", fileTags.Select(f => f.Name + ":" + f.Title).ToArray());
                        }


                        // All tags go into one comma-joined file-tag element, the holder's first
                        // child, followed by the study identifier and study document when present.
                        var fileTagNode = new XElement("file-tag", fileTagVlues);
                        elnerenContentHolder.Add(fileTagNode);

                        var studyIdentifier = xDoc.Root.Element("study-identifier");
                        // Adding an element that already has a parent adds a copy, so the cached
                        // ELNEREN document is left unchanged.
                        if (studyIdentifier != null)
                            elnerenContentHolder.Add(studyIdentifier);

                        var studyDocument = xDoc.Root.Element("study-document");
                        if (studyDocument != null)
                            elnerenContentHolder.Add(studyDocument);


                        // The holder is attached last, so a leaf that fails midway gets none. The
                        // filter above picks it up again on the next call as long as its version
                        // is still non-empty.
                        leaf.Add(elnerenContentHolder);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures outside the per-leaf loop are logged, and the document as far as it was
                // built is returned.
                Log.Error("GetIchSource: ", ex);
            }
            return xmlDocument;
			#endregion local variables
		}

		///<inheritdoc cref="IEctdRepository.GetRegionSource"/>
        public virtual object GetRegionSource(Submission submission, EctdApplication application)
        {
			#region local variables
			string dmsFilePath = submission.SubmissionPath + "\\" + submission.RegionalBackboneFilePath;
            // The stored copy uses the VD regional path, which need not match the DMS-side
            // relative path.
            string cachedFilePath = submission.SubmissionVdLocalPath + "\\" + submission.VdRegionalBackboneFilePath;

            var shouldBeCached = IsNotCachedSubmission(submission);

            // Only a failed download returns null here; exceptions from GetXmlDocument are not
            // caught and reach the caller.
            if (IsNotCachedSubmission(submission))
            {
                try
                {
                    DownloadDmsFileToCacheLocation(dmsFilePath, cachedFilePath, _credential, submission.RegionalObjectId);
                }
                catch (Exception ex)
                {
                    Log.Error("GetRegionSource: ", ex);
                    return null;
                }
            }
            // As in GetIchSource, a freshly downloaded copy bypasses the in-memory cache.
            return GetXmlDocument(cachedFilePath, dmsFilePath, !shouldBeCached, submission.LastModifiedDate.ToString(), submission.RegionalObjectId);
			#endregion local variables
		}

		/// <summary>
		/// downloads the dms file to cache location.
		/// </summary>
		/// <param name="dmsFilePath">The DMS file path.</param>
		/// <param name="cachedFilePath">The cached file path.</param>
		/// <param name="credential">The credential</param>
		/// <param name="objectId">The object id</param>
		protected void DownloadDmsFileToCacheLocation(string dmsFilePath, string cachedFilePath, DmsCredential credential, string objectId)
        {
            // When the cache location is in the DMS, the file is saved to a temporary local file
            // and then uploaded to the cache path; the temp file is disposed once the upload ends
            // or throws. Errors propagate to the caller.
            if (CacheConfiguration.Instance.IsDMSCachePath())
            {
                using (TempFile temp = new TempFile())
                {
                    DmsAccessUtil.SaveDmsFileToLocal(temp.FullName, dmsFilePath, objectId, _credential);
                    DmsAccessUtil.UploadFileToDMS(temp.FullName, cachedFilePath, _credential);
                }
            }
            else
            {
                DmsAccessUtil.DownloadDmsFileToCacheLocation(dmsFilePath, cachedFilePath, _credential, objectId);
            }
        }

        ///<inheritdoc cref="IEctdRepository.GetElnerenSource"/>
        public object GetElnerenSource(ELNEREN elnerenContent)
        {
			#region local variables
			ICacheManager cacheManager = GetCacheManager();
            var dmsFilePath = elnerenContent.Submission.SubmissionPath + "\\" + elnerenContent.XlinkHref;

            string cachedFolderPath = string.Empty;
            // In the non-hierarchy layout the ELNEREN is found by checksum, and its object id becomes
            // part of the cache key and the lookup folder.
            if (elnerenContent.Submission?.Dossier?.Repository != null && elnerenContent.Submission.Dossier.Repository.NonHierarchyStructure != null && (bool)elnerenContent.Submission.Dossier.Repository.NonHierarchyStructure )
            {
                var elnerenFilePath = Path.Combine(elnerenContent.Submission.SubmissionPath, elnerenContent.ReferenceSource?.FullPath);
                var applicationPath = Path.Combine(elnerenContent.Submission.SubmissionPath, elnerenContent.Submission.SequenceNumber);

                VELTATIA.TRS.Viewer.DmsUtility.DmsFile _file = DmsAccessUtil.GetDmsFileByCheckSum(elnerenFilePath, applicationPath, elnerenContent.LeafName, elnerenContent.Checksum, _credential);
                // When no file matches the checksum, the folder part stays empty, and both the key
                // and the fetch rely on the path alone.
                if (_file != null)
                {
                    cachedFolderPath = _file.DmsFileObjectId;
                }
            }
            // Joining the DMS path and object id with an underscore gives the same href in
            // different non-hierarchy files separate entries; in the hierarchy layout the key ends
            // with a bare underscore.
            var cachedKey = dmsFilePath + "_" + cachedFolderPath;
            object elnerenSourceCached =  cacheManager.GetData(cachedKey);
            // On a miss the content is read from the DMS and stored under the key; GetIchSource
            // treats a null result as a leaf with no ELNEREN.
            if (elnerenSourceCached == null)
            {
                elnerenSourceCached = DmsAccessUtil.GetDmsFileContentInXml(dmsFilePath, _credential, cachedFolderPath);
                cacheManager.AddOrUpdate(cachedKey, elnerenSourceCached);
            }
            return elnerenSourceCached;
			#endregion local variables
		}

		///<inheritdoc cref="IEctdRepository.GetCacheManager"/>
		public ICacheManager GetCacheManager()
        {
            // Resolved on each call. Every cache user in this class asks for the same cache name
            // and type name, so backbone, ELNEREN and valid-values keys share one key space.
            return DIContainerAccess.Instance.Resolve<ICacheFactory>().GetCacheManager("ArchivedEctdRepository", typeof(ArchivedEctdRepository).FullName);
        }

        /// <summary>
        /// Gets the cached file content in the format of xml
        /// </summary>
        /// <param name="cachePath">The local path</param>
        /// <param name="filePath">The source path on Dms</param>
        /// <param name="useCache">Indicates whether the cache file should be used if not modified</param>
        /// <param name="modifiedDate">The last modified date of the file</param>
        /// <param name="dmsObjectId">the object id</param>
        /// <returns>the content of cached file</returns>
        protected object GetXmlDocument(string cachePath, string filePath, bool useCache, string modifiedDate, string dmsObjectId = "")
        {
			#region local variables
			ICacheManager cacheManager = GetCacheManager();
            // The key joins the DMS path, object id and modified-date text, so a new
            // LastModifiedDate gives a new key, and entries under earlier keys are no longer read.
            var cacheKey = filePath + dmsObjectId + modifiedDate;

            // With useCache false the lookup is skipped and the entry under this key is removed,
            // forcing a reload from the stored copy or the DMS.
            var cachedXDocument = useCache ? cacheManager.GetData(cacheKey) as XDocument : null;
            if (cachedXDocument != null)
                return cachedXDocument;

            cacheManager.RemoveData(cacheKey);
            if (!CacheConfiguration.Instance.IsDMSCachePath())
            {
                // Local cache: a readable file is parsed, and a corrupt one is overwritten with
                // the DMS content when that is non-null. A missing file is read straight from the
                // DMS and not written locally.
                if (File.Exists(cachePath))
                {
                    try
                    {
                        cachedXDocument = XDocument.Load(cachePath);
                    }
                    catch
                    {
                        cachedXDocument = DmsAccessUtil.GetDmsFileContentInXml(filePath, _credential, dmsObjectId);
                        if (cachedXDocument != null)
                            cachedXDocument.Save(cachePath);
                    }
                }
                else
                {
                    cachedXDocument = DmsAccessUtil.GetDmsFileContentInXml(filePath, _credential, dmsObjectId);
                }
            }
            else
            {
                // DMS cache location: the copy is read from the cache path with a credential
                // derived for that location, with no fallback to the source file.
                DmsCredential cacheLocationCredential = DmsAccessUtil.CreateDmsCacheLocationCredential(_credential);
                cachedXDocument = DmsAccessUtil.GetDmsFileContentInXml(cachePath, cacheLocationCredential,"");
                
            }
            // Only a non-null document is kept, and it is kept permanently, so a failed load is
            // tried again on the next call.
            if (cachedXDocument != null)
                cacheManager.AddOrUpdatePermanently(cacheKey, cachedXDocument);
            return cachedXDocument;
			#endregion local variables
		}

		/// <summary>
		/// Determines whether the specified submission is cached
		/// </summary>
		/// <param name="submission">The submission to check</param>
		/// <returns>True if the submission is recently cached, otherwise false</returns>
		protected bool IsNotCachedSubmission(Submission submission)
        {
            // True when the submission was modified after its last caching, meaning the stored
            // copy is stale; equal dates return false.
            return submission.LastModifiedDate > submission.LastCachedDate;
        }

        ///<inheritdoc cref="IEctdRepository.DownLoadElnerenFile"/>
        public void DownLoadElnerenFile(ELNEREN elnerenContent)
        {
        }
        #endregion IEctdRepository implemenation
    }
}
