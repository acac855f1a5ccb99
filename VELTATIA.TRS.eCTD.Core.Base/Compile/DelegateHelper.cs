/*
 * Bundles the callbacks the compile service hands around as delegates, with one constructor per
 * use: reading file times, writing a checksum, unloading a submission, and computing and caching
 * checksums. Each method relies only on the fields its own constructor sets, so a helper must be
 * built with the constructor that matches the method it hands out. Checksums come from hashing a
 * DMS rendition stream. A persistent cache entry is trusted only while creation time, last write
 * time and length still match.
 */
using log4net;
using Unity;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    public class DelegateHelper
    {
        /// <summary>
        /// Set only by the leaf-element constructor; used by GetLastWriteTime.
        /// </summary>
        private readonly ILeafElement leafElement;
        private readonly ILeaf leaf;
        private readonly VELTATIA.TRS.eCTD.Core.Interface.Model.IFile file;

        /// <summary>
        /// Set, together with leaf and file, by the four-argument constructor that UpdateChecksum
        /// relies on.
        /// </summary>
        private readonly bool useChecksumCache;
        private readonly SetChecksum setCachedChecksum;

        /// <summary>
        /// Set by the container constructors for UnloadSubmission; a null submission makes
        /// unloading a no-op.
        /// </summary>
        private readonly EntityContainer container;
        private readonly EntityContainer.SubmissionRow submission;

        /// <summary>
        /// When set, checksums and time stamps come from this rendition; otherwise they come from
        /// _target.
        /// </summary>
        protected readonly DmsRendition _rendition;
        protected readonly IFile _target;

        private readonly IDirectoryPath applicationPath;

        ///////////////////////////////////////
        //             Dependancy            //
        ///////////////////////////////////////
        [Dependency]
        public System.Func<IDmsRendition> GetDmsRenditionService { get; set; }

        
        [Dependency]
        public System.Func<ICachedChecksumInfo> CreateCachedChecksumInfo { get; set; }

        [Dependency]
        public System.Lazy<IServiceHelper> ServiceHelper { get; set; }
        /// <summary>
        /// Holds the value SetCachedChecksum is storing, so GetOrSetCachedChecksum can read it
        /// through a Func.
        /// </summary>
        private string checksumForSet;
        private string _hashName = "";

        [InjectionConstructor]
        public DelegateHelper()
        {
        }
        
        public string HashName
        {
            get
            {
                // Null or empty falls back to MD5, so assigning an empty name restores the
                // default.
                if (string.IsNullOrEmpty(_hashName))
                {
                    _hashName = "MD5";
                }

                return _hashName;
            }
            set
            {
                _hashName = value;
            }
        }


        public DelegateHelper(ILeafElement leafElement)
        {
            this.leafElement = leafElement;
        }

        public DateTime GetLastWriteTime()
        {
            // Any failure here, including opening the DMS file, is logged, and the current time is
            // returned instead.
            try
            {
                DmsFile file = leafElement.OpenDmsFile().Handle;

                // Changes to the stamping signature modify the actual file and the file attributes,
                // so a change of the file attributes may indeed mean that the file has changed. This includes
                // file copy which does not change the actual file's LastWriteTime. So use the maximum of
                // CreationTime and LastWriteTime to cover both cases.
                DateTime creationTime = file.CreationTime, lastWriteTime = file.LastWriteTime;
                // For example, a copy created at 10:05 of a file last written at 09:00 reports
                // 10:05.
                return creationTime > lastWriteTime ? creationTime : lastWriteTime;
            }
            catch (Exception exception)
            {
                Log.Error("GetLastWriteTime eating exception: ", exception);
            }

            // Just return the current time if anything fails above
            return DateTime.Now;
        }

        public DelegateHelper(ILeaf leaf, VELTATIA.TRS.eCTD.Core.Interface.Model.IFile file, bool useChecksumCache, SetChecksum setCachedChecksum)
        {
            this.leaf = leaf;
            this.file = file;
            this.useChecksumCache = useChecksumCache;
            this.setCachedChecksum = setCachedChecksum;
        }

        public void UpdateChecksum(string checksum)
        {
            // Read outside the try, so a failure here propagates instead of being logged.
            IConfigurationSettings settings = leaf.Submission.Settings;
            ILeafObject leafObject = null;

            try
            {
                ISubmission submission = null;
                // When the auxiliary submission is an XML submission, the leaf's own submission
                // handle is searched; otherwise the auxiliary one is searched.
                if (leaf.Submission.AuxiliarySubmission is IXmlSubmission) // full submission
                {
                    submission = leaf.Submission.Handle;
                }
                else // incremental submission
                {
                    submission = leaf.Submission.AuxiliarySubmission.Handle;
                }

                if (submission != null)
                {
                    if (!string.IsNullOrEmpty(leaf.FullHRef))
                    {
                        // Matches on leaf ID and on the stored href being a suffix of the leaf's
                        // full href; the first match is used.
                        leafObject = submission.Leaves.OfType<ILeafObject>().FirstOrDefault(
                            candidate => string.Equals(candidate.LeafID, leaf.Id)
                                          && leaf.FullHRef.EndsWith(candidate.HRef));
                    }
                }
            }
            catch (Exception exception)
            {
                // A failed lookup leaves leafObject null, which only skips the audit entry; the
                // checksum is still set below.
                Log.Error("UpdateChecksum eating exception: ", exception);
            }


            if (useChecksumCache)
            {
                // An audit entry is written only with caching on and when the stored checksum
                // differs, ignoring case. Key .3 is used when no checksum was stored, and key .4
                // also carries the old value.
                if (leafObject != null && !string.Equals(leafObject.Checksum, checksum,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    if (string.IsNullOrEmpty(leafObject.Checksum))
                    {
                        settings.Logger.Log(leafObject, "AuditTrail.Leaf.ChecksumRecycled.3",
                            new string[] { leafObject.Name, leafObject.LeafID, checksum });
                    }
                    else
                    {
                        settings.Logger.Log(leafObject, "AuditTrail.Leaf.ChecksumRecycled.4",
                            new string[] { leafObject.Name, leafObject.LeafID, checksum, leafObject.Checksum });
                    }
                }
            }

            leaf.Checksum = checksum;

            // With no file model, only the leaf is updated.
            if (file != null)
                file.Checksum = checksum;

            // Cache the checksum
            if (useChecksumCache) setCachedChecksum(checksum);
        }

        public DelegateHelper(EntityContainer container, EntityContainer.SubmissionRow submission)
        {
            this.container = container;
            this.submission = submission;
        }

        public DelegateHelper(EntityContainer container)
        {
            this.container = container;
        }

        public void UnloadSubmission(bool disposing)
        {
            try
            {
                // The container-only constructor leaves submission null, so that helper removes
                // nothing.
                if (submission != null)
                {
                    // We have to keep a separate list of potential orphaned files being freed by unloading this
                    // submission because we cannot delete rows from the EntityContainer.File table while enumerating it.
                    System.Collections.Generic.List<EntityContainer.FileRow> orphanedFiles =
                        new System.Collections.Generic.List<EntityContainer.FileRow>();

                    // First gathers the distinct file rows used by this submission's leaves.
                    foreach (EntityContainer.LeafRow leafRow in container.Leaf)
                    {
                        if (leafRow.SubmissionId == submission.Id &&
                            !orphanedFiles.Contains(leafRow.FileRow)) // skip if already put in list
                        {
                            // Keep track of the file being freed
                            orphanedFiles.Add(leafRow.FileRow);
                        }
                    }

                    // For each candidate, every leaf row is scanned before anything is deleted.
                    // For example, a file used by both submission 1 and submission 2 stays when 1
                    // is unloaded.
                    orphanedFiles.RemoveAll(fileRow => container.Leaf.Cast<EntityContainer.LeafRow>().Any(
                        other => other.SubmissionId != submission.Id && other.FileRow == fileRow));

                    // Remove the submission now
                    container.Submission.RemoveSubmissionRow(submission);

                    // Remove orphaned file rows
                    foreach (EntityContainer.FileRow fileRow in orphanedFiles)
                    {
                        // File rows still referenced by another submission's leaves are kept.
                        container.File.RemoveFileRow(fileRow);
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so unloading never throws.
                Log.Error("There is error when unload submission data", exception);
            }
        }

        public virtual string GetChecksum()
        {
            string checksum = null;

            // The rendition stream is fetched through a repository that is disposed after use,
            // then hashed. An unsuccessful response leaves the result null.
            if (_rendition != null)
            {
                using (IDmsMetaRepository metaRepository = ServiceHelper.Value.GetDmsMetaRepository())
                {
                    StreamResponse responseValue = metaRepository.RenditionGetStream(_rendition);

                    if (responseValue.Success)
                    {
                        checksum = GenerateCheckSum(responseValue.Result);
                        responseValue?.Result?.Dispose();
                    }
                }
            }
            else
            {
                // Without a rendition, the target's stored checksum is returned, or null when
                // there is no target.
                checksum = _target?.Checksum;
            }

            return checksum;
        }

        private string GenerateCheckSum(System.IO.Stream stream)
        {
            // A null stream gives an empty string rather than null.
            if (stream == null || string.IsNullOrEmpty(HashName))
                return string.Empty;

            // Hyphens are stripped, so "SHA-256" becomes "SHA256" for HashAlgorithm.Create, which
            // returns null for names it does not know.
            using (var hashAlgorithm = HashAlgorithm.Create(HashName.Replace("-", "")))
            {
                if (hashAlgorithm == null)
                    throw new ArgumentException("Unknown hash algorithm: " + HashName);

                var md5Data = hashAlgorithm.ComputeHash(stream);
                stream.Close();

                // The bytes become lower-case hex with no separators; for example, 0xAB, 0x01
                // gives "ab01".
                return System.BitConverter.ToString(md5Data).Replace("-", "").ToLowerInvariant();
            }
        }

        public DelegateHelper(IDirectoryPath applicationPath, ILeaf leaf, DmsRendition rendition, IFile target)
        {
            this.applicationPath = applicationPath;
            this.leaf = leaf;
            _rendition = rendition;
            _target = target;
        }

        public DelegateHelper(IDirectoryPath applicationPath, ILeaf leaf, IFile target)
        {
            this.applicationPath = applicationPath;
            this.leaf = leaf;
            _target = target;
        }

        public DelegateHelper(IDirectoryPath applicationPath, ILeaf leaf)
        {
            this.applicationPath = applicationPath;
            this.leaf = leaf;
        }
        
        /// <summary>
        /// Times within one second count as equal: 0.7 s apart matches, 1.0 s apart does not.
        /// </summary>
        private bool EqualsTotalSeconds(DateTime dt1, DateTime dt2) => Math.Abs((dt1 - dt2).TotalSeconds) < 1;

        /// <summary>
        /// Get checksum with not set checksum.
        /// </summary>
        /// <returns></returns>
        public string GetCachedChecksum()
        {
            // The predicate accepts any cached value, so a current entry is returned as is.
            // GetChecksum runs only when the entry is missing or stale.
            return GetOrSetCachedChecksum(GetChecksum, x => true);
        }

        private string GetChecksumForSet()
        {
            return checksumForSet;
        }

        public void SetCachedChecksum(string checksum)
        {
            // The value is parked in a field because GetOrSetCachedChecksum takes a getter. The
            // predicate treats a stored entry as current only when it already holds this checksum,
            // so a different stored value is overwritten.
            checksumForSet = checksum;
            GetOrSetCachedChecksum(GetChecksumForSet, x => checksumForSet == x);
        }

        private string GetOrSetCachedChecksum(Func<string> getChecksum, Predicate<string> predicate)
        {
            // With no target handle, the DMS file is looked up from the rendition; with neither,
            // null is returned below.
            DmsFile file = _target?.Handle;

            if (file == null && _rendition != null)
            {
                using (IDmsMetaRepository metaRepository = ServiceHelper.Value.GetDmsMetaRepository())
                {
                    file = metaRepository.RenditionGetFile(_rendition);
                }
            }

            // Errors in checksum generation can occur here because there is no actual file to generate the
            // checksum from
            if (file == null) return null;

            // target file info
            ContentType contentType = _rendition == null
                ? _target.Volume.GetContentType(VELTATIA.TRS.Common.Win.IO.Path.GetExtension(this.leaf.FullHRef))
                : _rendition.ContentType;

            // Metadata come from the rendition when there is one, otherwise from the target. The
            // target cannot be null here, because a null file has already returned.
            var creationTime = _rendition == null ? _target.CreationTime : _rendition.CreationTime;
            var lastWriteTime = _rendition == null ? _target.Handle.LastWriteTime : _rendition.LastWriteTime;
            var length = _rendition == null ? _target.Length : _rendition.Length;

            IDmsRendition targetFileInfo = null;
            // With a known content type, the rendition record is looked up by content and version
            // label; otherwise it is looked up by file and version label.
            if (contentType != null && !string.IsNullOrEmpty(contentType.Value))
            {
                DmsContent dmsContent = null;

                dmsContent = new DmsContent(file, contentType.Value);


                targetFileInfo = GetDmsRenditionService().GetByDmsContent(dmsContent, file.VersionLabel);
            }
            else
            {
                targetFileInfo = GetDmsRenditionService().GetByDmsFile(file, file.VersionLabel);
            }

            // checksum cache info
            ICachedChecksumInfo checksumInfo = CreateCachedChecksumInfo().GetCachedChecksumInfo(targetFileInfo);

            // With no entry, a new one is created and filled below. An existing entry is returned
            // only if both times match within a second, the lengths are equal and the predicate
            // accepts it; otherwise it is refreshed in place.
            if (checksumInfo == null)
                checksumInfo = CreateCachedChecksumInfo();

            else if (checksumInfo.CreationTime.HasValue
                        && EqualsTotalSeconds(creationTime, checksumInfo.CreationTime.Value)
                        && checksumInfo.LastWriteTime.HasValue
                        && EqualsTotalSeconds(lastWriteTime, checksumInfo.LastWriteTime.Value)
                        && checksumInfo.Length.HasValue
                        && length == checksumInfo.Length.Value
                        && predicate(checksumInfo.Checksum))
                return checksumInfo.Checksum;

            checksumInfo.DmsRenditionKey = targetFileInfo.ID;
            checksumInfo.CreationTime = creationTime;
            checksumInfo.LastWriteTime = lastWriteTime;
            checksumInfo.Length = length;
            checksumInfo.Checksum = getChecksum();

            // A zero key means the record was never stored, so it is inserted; otherwise it is
            // updated.
            if (checksumInfo.DataModel.ChecksumKey == 0)
                checksumInfo.InsertDb();
            else
                checksumInfo.UpdateDb();

            Log.Debug("checksumInfo.Checksum: " + file.FullPath + " :: " + checksumInfo.Checksum);

            return checksumInfo.Checksum;

        }

        /// <summary>
        /// Sets the name used by GenerateCheckSum; an empty name reads back as MD5.
        /// </summary>
        public virtual void SetHashAlgorithm(string hashName)
        {
            HashName = hashName;
        }
        /// <summary>
        /// Signature shared by the checksum-writing callbacks passed to
        /// CompileService.UpdateChecksum.
        /// </summary>
        public delegate void SetChecksum(string checksum);

        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
