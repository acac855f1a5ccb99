/*
 * Routes document-management lookups on folders, versions and version lists to an IDmsRepository
 * chosen by the DmsRepositoryName carried on the input. Each method checks its input, opens a
 * repository through EndPointToRepository, forwards the call with the same arguments, and returns
 * that repository's result unchanged. The using block disposes the repository once the call ends.
 * A single volume or version is routed by its own name, while a list is routed by its first
 * element's name and sent whole to that one repository. Failed checks are logged at error level
 * when enabled and then thrown as ArgumentException.
 */
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.WCF.DMS.Utilities;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
    {
        #region Folder
        
        /// <summary>
        /// Lists the folder names under parentPath on the given volume. parentPath is not checked
        /// here and goes to the repository as given, null included. The three guards run in order,
        /// so a null volume fails before its name is read.
        /// </summary>
        public IList<FolderNameInfo> VolumeGetFolderNames(DmsVolume dmsVolume, String parentPath)
        {
            // This must come first: the later guards read dmsVolume.DmsRepositoryName and would
            // otherwise throw NullReferenceException instead of the ArgumentException callers get
            // here.
            if (dmsVolume == null)
            {
                // The IsErrorEnabled guard only skips logging; the exception below is thrown
                // whatever the log level.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetFolderNames dmsVolume is null");
                throw new System.ArgumentException("Argument exception in VolumeGetFolderNames dmsVolume is null");
            }
            // IsNullOrEmpty rejects an empty name as well as a null one, so "" never reaches the
            // EndPointToDriver lookup.
            if (String.IsNullOrEmpty(dmsVolume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetFolderNames dmsVolume.DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VolumeGetFolderNames dmsVolume.DmsRepositoryName is null");
            }
            // A name must be a key of EndPointToDriver before any repository is opened. An unknown
            // name therefore surfaces as ArgumentException with the name in the message, and no
            // repository is created for it.
            if (!EndPointToDriver.ContainsKey(dmsVolume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetFolderNames dmsVolume.DmsRepositoryName is unknown: " + dmsVolume.DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VolumeGetFolderNames dmsVolume.DmsRepositoryName is unknown: " + dmsVolume.DmsRepositoryName);
            }

            // A new repository is obtained for every call and disposed when the block exits,
            // whether it returns or throws. The return value is produced before Dispose runs, so
            // whatever the repository returns must not depend on it staying open.
            using (IDmsRepository repository = EndPointToRepository(dmsVolume.DmsRepositoryName))
            {
                return repository.VolumeGetFolderNames(dmsVolume, parentPath);
            }
        }

        #endregion

        #region Version

        /// <summary>
        /// The Version methods hand their input checks to ValidateError, passing their own method
        /// name. They then read version.DmsRepositoryName to pick the repository, so those checks
        /// have to cover a null version for this line to be reached safely.
        /// </summary>
        public DmsRendition VersionGetPrimaryRendition(DmsVersion version)
        {
            ValidateError(version, "VersionGetPrimaryRendition");

            // Same pattern as the folder lookup: one repository per call, disposed after the
            // primary rendition has been fetched.
            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                return repository.VersionGetPrimaryRendition(version);
            }
        }

        /// <summary>
        /// Forwards to the repository named on the version and returns its DocumentType unchanged.
        /// </summary>
        public DocumentType VersionGetDocumentType(DmsVersion version)
        {
            ValidateError(version, "VersionGetDocumentType");

            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                return repository.VersionGetDocumentType(version);
            }
        }

        /// <summary>
        /// Returns the ImplicitLabel reported by the version's own repository.
        /// </summary>
        public ImplicitLabel VersionGetImplicitLabel(DmsVersion version)
        {
            ValidateError(version, "VersionGetImplicitLabel");

            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                return repository.VersionGetImplicitLabel(version);
            }
        }

        /// <summary>
        /// The content type list comes straight from the repository. No filtering, copying or
        /// empty-list handling happens here.
        /// </summary>
        public IList<ContentType> VersionGetContentTypes(DmsVersion version)
        {
            ValidateError(version, "VersionGetContentTypes");

            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                return repository.VersionGetContentTypes(version);
            }
        }

        /// <summary>
        /// Same ValidateError-then-forward sequence as the other Version methods, here returning
        /// all renditions of the version.
        /// </summary>
        public IList<DmsRendition> VersionRenditions(DmsVersion version)
        {
            ValidateError(version, "VersionRenditions");

            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                return repository.VersionRenditions(version);
            }
        }

        #endregion

        #region Version List

        /// <summary>
        /// Selects one version from the list using an implicit label, inside the repository named
        /// by the list's first element. label is not checked here and is forwarded as is.
        /// </summary>
        public DmsVersion VersionListSelectSingleVersion(IList<DmsVersion> versionList, ImplicitLabel label)
        {
            // An empty list is rejected the same way as a null one, under the same message. That
            // guarantees First() below has an element to return.
            if (versionList == null || !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectSingleVersion versionList is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectSingleVersion versionList is null");
            }
            // Only the first element's name is checked. For example, a list whose first version
            // names a known repository "A" and whose second names "B" passes every guard and goes
            // entirely to repository A.
            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectSingleVersion versionList.First().DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectSingleVersion versionList.First().DmsRepositoryName is null");
            }
            // Because the name is re-read through First() at each step, all three checks and the
            // routing below use the same first element.
            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectSingleVersion versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionListSelectSingleVersion versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
            }
            // The whole list, not just the first element, goes to the chosen repository, which
            // picks the single version.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListSelectSingleVersion(versionList, label);
            }
        }

        /// <summary>
        /// Same as the implicit-label selection, but matches against a list of Label values. labels
        /// is forwarded without any null or empty check.
        /// </summary>
        public DmsVersion VersionListSelectSingleVersionWithLabels(IList<DmsVersion> versionList, IList<Label> labels)
        {
            if (versionList == null || !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectSingleVersionWithLabels versionList is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectSingleVersionWithLabels versionList is null");
            }
            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectSingleVersionWithLabels versionList.First().DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectSingleVersionWithLabels versionList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectSingleVersionWithLabels versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionListSelectSingleVersionWithLabels versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
            }
            // The repository named by the first version decides which single version matches the
            // labels.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListSelectSingleVersionWithLabels(versionList, labels);
            }
        }
        
        /// <summary>
        /// Returns every version in the list that matches the implicit label, as decided by the
        /// first element's repository. An empty input never gets here because the guard below
        /// throws.
        /// </summary>
        public IList<DmsVersion> VersionListSelectVersions(IList<DmsVersion> versionList, ImplicitLabel label)
        {
            if (versionList == null || !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectVersions versionList is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectVersions versionList is null");
            }
            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectVersions versionList.First().DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectVersions versionList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectVersions versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionListSelectVersions versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
            }
            // The list passes through unchanged, so any ordering or duplicates in versionList
            // reach the repository as given.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListSelectVersions(versionList, label);
            }
        }

        /// <summary>
        /// Multi-result form of the label-list selection. The guards are the same as in the other
        /// list methods, and routing again follows versionList.First().
        /// </summary>
        public IList<DmsVersion> VersionListSelectVersionsWithLabels(IList<DmsVersion> versionList, IList<Label> labels)
        {
            if (versionList == null || !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectVersionsWithLabels versionList is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectVersionsWithLabels versionList is null");
            }
            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectVersionsWithLabels versionList.First().DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionListSelectVersionsWithLabels versionList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListSelectVersionsWithLabels versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionListSelectVersionsWithLabels versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
            }
            // Returns the repository's list as is; this layer does not merge or reorder results.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListSelectVersionsWithLabels(versionList, labels);
            }
        }

        #endregion

        #region Version Document

        /// <summary>
        /// Resolves the documents for a list of versions in one repository call rather than one
        /// call per version. The repository is chosen from the first version's name.
        /// </summary>
        public IList<DmsDocument> VersionListGetDocuments(IList<DmsVersion> versionList)
        {
            if (versionList == null || !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetDocuments versionList is null");
                throw new System.ArgumentException("Argument exception in VersionListGetDocuments versionList is null");
            }
            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetDocuments versionList.First().DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionListGetDocuments versionList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetDocuments versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionListGetDocuments versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
            }
            // A single repository handles the whole list, so every version is looked up in the
            // repository named by the first element.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListGetDocuments(versionList);
            }
        }

        /// <summary>
        /// Returns the document a version belongs to. Unlike the other Version-region methods, it
        /// checks its input inline, using the same three guards as the folder lookup.
        /// </summary>
        public DmsDocument VersionGetDocument(DmsVersion version)
        {
            if (version == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetDocument version is null");
                throw new System.ArgumentException("Argument exception in VersionGetDocument version is null");
            }
            // The name check runs only after the null check above, because reading
            // DmsRepositoryName on a null version would throw a different exception type.
            if (String.IsNullOrEmpty(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetDocument version.DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionGetDocument version.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetDocument version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionGetDocument version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);
            }
            // The repository is picked by the version's own name and disposed after the document
            // has been returned.
            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                return repository.VersionGetDocument(version);
            }
        }

        /// <summary>
        /// Returns the file for a version, with the same inline null, empty-name and unknown-name
        /// guards as VersionGetDocument.
        /// </summary>
        public DmsFile VersionGetFile(DmsVersion version)
        {
            if (version == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetFile version is null");
                throw new System.ArgumentException("Argument exception in VersionGetFile version is null");
            }
            if (String.IsNullOrEmpty(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetFile version.DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionGetFile version.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(version.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionGetFile version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionGetFile version.DmsRepositoryName is unknown: " + version.DmsRepositoryName);
            }
            // One repository call per version. Any failure inside the repository propagates after
            // Dispose has run.
            using (IDmsRepository repository = EndPointToRepository(version.DmsRepositoryName))
            {
                return repository.VersionGetFile(version);
            }
        }

        #endregion

        #region Version Document List

        /// <summary>
        /// Returns primary rendition information for every version in the list through one call to
        /// the repository named by the first version.
        /// </summary>
        public IList<DmsDocumentInfo> VersionListGetPrimaryRenditionInfos(IList<DmsVersion> versionList)
        {
            // Null and empty lists both fail here with ArgumentException, so callers get an
            // exception, not an empty result, when there is nothing to look up.
            if (versionList == null || !versionList.Any())
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetPrimaryRenditionInfos versionList is null");
                throw new System.ArgumentException("Argument exception in VersionListGetPrimaryRenditionInfos versionList is null");
            }
            if (String.IsNullOrEmpty(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetPrimaryRenditionInfos versionList.First().DmsRepositoryName is null");
                throw new System.ArgumentException("Argument exception in VersionListGetPrimaryRenditionInfos versionList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(versionList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VersionListGetPrimaryRenditionInfos versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
                throw new System.ArgumentException("Argument exception in VersionListGetPrimaryRenditionInfos versionList.First().DmsRepositoryName is unknown: " + versionList.First().DmsRepositoryName);
            }
            // The list is forwarded whole. The result comes back from that single repository
            // without further processing.
            using (IDmsRepository repository = EndPointToRepository(versionList.First().DmsRepositoryName))
            {
                return repository.VersionListGetPrimaryRenditionInfos(versionList);
            }
        }

        #endregion
    }
}
