/*
 * Routes document, file, rendition, compound and version requests to the storage backend named by
 * each argument's DmsRepositoryName, as part of the partial DmsMetaRepository. Every public method
 * here first validates its argument, either with its own checks or through ValidateError. It then
 * gets a disposable backend from EndPointToRepository for that name, forwards the call with the
 * same arguments, and returns the backend's result unchanged. The explicit checks run in a fixed
 * order: null argument, then null or empty repository name, then a name that EndPointToDriver does
 * not contain. Each failure logs only when error logging is enabled but always throws
 * ArgumentException. The backend handle lives only for one call and is disposed even if the
 * forwarded call throws.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileInfo = VELTATIA.TRS.WCF.DMS.Domain.FileInfo;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository
    {
        #region | Document  |
        /// <summary>
        /// Searches the given folder through the backend that folder.DmsRepositoryName selects. The
        /// pattern, subfolder flag and display mode are passed on untouched, so their meaning is
        /// set by the backend.
        /// </summary>
        public IList<DmsDocumentInfo> FileSearch(DmsFolder folder, string searchPattern, bool includeSubFolder, DisplayMode displayMode)
        {
            // The folder's DmsRepositoryName is read on the next line, so any checking of the
            // folder has to happen here, before that read.
            ValidateError(folder, "FileSearch");

            // The returned list is taken from the backend before the using block disposes it, so
            // the caller still gets the result after the handle is released.
            using (var dms = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dms.FileSearch(folder, searchPattern, includeSubFolder, displayMode);
            }
        }
        /// <summary>
        /// Creates a rendition of an existing DMS file from a FileInfo, in the backend named by the
        /// file's DmsRepositoryName. Validation is written out inline here instead of going through
        /// ValidateError.
        /// </summary>
        public DmsRendition FileCreateRendition(DmsFile dmsFilefile, FileInfo @file, NextVersion nextVersion, ContentType contentType)
        {
            // The null check must come first, because the checks that follow dereference
            // dmsFilefile.DmsRepositoryName.
            if (dmsFilefile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRendition dmsFilefile is null");
                throw (new ArgumentException("Argument exception in FileCreateRendition dmsFilefile is null"));
            }

            // IsNullOrEmpty treats an empty name the same as a missing one, so an empty name is
            // rejected here and never reaches the lookup.
            if (string.IsNullOrEmpty(dmsFilefile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRendition dmsFilefile.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRendition dmsFilefile.DmsRepositoryName is null"));
            }

            // Rejects a repository name that EndPointToDriver does not contain. A request for an
            // unconfigured repository therefore fails with ArgumentException before any backend
            // handle is created. For example, a name "X" that is not a key fails here, and
            // EndPointToRepository is never called.
            if (!EndPointToDriver.ContainsKey(dmsFilefile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRendition dmsFilefile.DmsRepositoryName is unknown: {dmsFilefile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRendition dmsFilefile.DmsRepositoryName is unknown: " + dmsFilefile.DmsRepositoryName));
            }

            // The backend handle is scoped to this single call. Holding it beyond the using block
            // is not possible, because it is disposed on exit, including when the call throws.
            using (var dms = EndPointToRepository(dmsFilefile.DmsRepositoryName))
            {
                return dms.FileCreateRendition(dmsFilefile, file, nextVersion, contentType);
            }
        }

        /// <summary>
        /// Does the same as FileCreateRendition, but takes the rendition content as a Stream
        /// instead of a FileInfo.
        /// </summary>
        public DmsRendition FileCreateRenditionWithStream(DmsFile file, Stream stream, NextVersion nextVersion, ContentType contentType)
        {
            if (file == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            // The guard order is the same as in FileCreateRendition. The argument, then the name,
            // then the configured-name lookup must all pass before a backend is created.
            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {file.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + file.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(file.DmsRepositoryName))
            {
                // The stream is handed to the backend as is. This layer neither reads, rewinds nor
                // closes it, so the caller keeps ownership of it.
                return dms.FileCreateRenditionWithStream(file, stream, nextVersion, contentType);
            }
        }

        /// <summary>
        /// This is virtual, so a derived repository can replace how the read-only flag is routed.
        /// In this class it only validates and forwards the flag.
        /// </summary>
        public virtual void FileSetReadOnly(DmsFile file, bool isReadOnly)
        {
            // ValidateError receives the operation name. file.DmsRepositoryName is read right
            // after it, so this call is the only guard before that read.
            ValidateError(file, "FileSetReadOnly");

            using (var dms = EndPointToRepository(file.DmsRepositoryName))
            {
                dms.FileSetReadOnly(file, isReadOnly);
            }
        }
        /// <summary>
        /// This is the first of six compound queries that share the same three-step guard and
        /// differ only in the backend method they forward to. It returns the primary rendition at
        /// the current version for a compound file. The customColumns argument is passed on to the
        /// backend.
        /// </summary>
        public IList<DmsFile> FileGetCompoundCurrentVersionPrimaryRendition(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            if (dmsFile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            // Only names present in EndPointToDriver get past this point. The same set of keys
            // therefore decides routing for all the compound queries.
            if (!EndPointToDriver.ContainsKey(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {dmsFile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + dmsFile.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(dmsFile.DmsRepositoryName))
            {
                return dms.FileGetCompoundCurrentVersionPrimaryRendition(dmsFile, customColumns);
            }
        }
        /// <summary>
        /// This compound query asks the backend for every rendition at the current version instead
        /// of only the primary one.
        /// </summary>
        public IList<DmsFile> FileGetCompoundAllRenditionsAtCurrentVersion(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            if (dmsFile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {dmsFile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + dmsFile.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(dmsFile.DmsRepositoryName))
            {
                return dms.FileGetCompoundAllRenditionsAtCurrentVersion(dmsFile, customColumns);
            }
        }
        /// <summary>
        /// This compound query asks for the primary rendition across all versions instead of only
        /// the current version.
        /// </summary>
        public IList<DmsFile> FileGetCompoundAllVersionsPrimaryRendition(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            if (dmsFile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {dmsFile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + dmsFile.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(dmsFile.DmsRepositoryName))
            {
                return dms.FileGetCompoundAllVersionsPrimaryRendition(dmsFile, customColumns);
            }
        }
        /// <summary>
        /// This compound query combines both axes, asking for all renditions from all versions.
        /// </summary>
        public IList<DmsFile> FileGetCompoundAllRenditionsFromAllVersions(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            if (dmsFile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {dmsFile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + dmsFile.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(dmsFile.DmsRepositoryName))
            {
                return dms.FileGetCompoundAllRenditionsFromAllVersions(dmsFile, customColumns);
            }
        }
        /// <summary>
        /// This compound query limits the result to PDF renditions at the current version.
        /// </summary>
        public IList<DmsFile> FileGetCompoundPdfRenditionsAtCurrentVersion(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            if (dmsFile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {dmsFile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + dmsFile.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(dmsFile.DmsRepositoryName))
            {
                return dms.FileGetCompoundPdfRenditionsAtCurrentVersion(dmsFile, customColumns);
            }
        }

        /// <summary>
        /// Vraca verzije do trenutne verzije(Nalazi se pod dokumentima)
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public IList<DmsFile> FileGetCompoundPdfRenditionsFromAllVersions(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            // The null check comes before any member access, in the same order as the other
            // compound queries. The rest of the method forwards to
            // FileGetCompoundPdfRenditionsFromAllVersions on the selected backend.
            if (dmsFile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {dmsFile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + dmsFile.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(dmsFile.DmsRepositoryName))
            {
                return dms.FileGetCompoundPdfRenditionsFromAllVersions(dmsFile, customColumns);
            }
        }
        /// <summary>
        /// Returns the folders that the backend associates with a compound file. It uses the same
        /// three guards as the compound rendition queries but takes no custom columns.
        /// </summary>
        public IList<DmsFolder> FileGetCompoundFolders(DmsFile dmsFile)
        {
            if (dmsFile == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file is null"));
            }

            if (string.IsNullOrEmpty(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(dmsFile.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: {dmsFile.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in FileCreateRenditionWithStream file.DmsRepositoryName is unknown: " + dmsFile.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(dmsFile.DmsRepositoryName))
            {
                return dms.FileGetCompoundFolders(dmsFile);
            }
        }
        #endregion

        #region | Version |

        /// <summary>
        /// Vraca sve verzije (Nalazi se pod dokumentima)
        /// </summary>
        public IList<DmsVersion> DocumentGetAllVersions(DmsDocument document)
        {
            // ValidateError runs before document.DmsRepositoryName is used to pick the backend for
            // the version list.
            ValidateError(document, "DocumentGetAllVersions");

            using (var dms = EndPointToRepository(document.DmsRepositoryName))
            {
                return dms.DocumentGetAllVersions(document);
            }
        }
        #endregion

        #region | Document  |
        /// <summary>
        /// Resolves the file belonging to a document through the document's backend, with the same
        /// ValidateError-then-forward pattern used by the other version and document getters.
        /// </summary>
        public DmsFile DocumentGetFile(DmsDocument document)
        {
            ValidateError(document, "DocumentGetFile");

            using (var dms = EndPointToRepository(document.DmsRepositoryName))
            {
                return dms.DocumentGetFile(document);
            }
        }

        /// <summary>
        /// The current and latest version getters are separate backend calls, and this class does
        /// not compare or merge their results.
        /// </summary>
        public DmsVersion DocumentGetCurrentVersion(DmsDocument document)
        {
            ValidateError(document, "DocumentGetCurrentVersion");

            using (var dms = EndPointToRepository(document.DmsRepositoryName))
            {
                return dms.DocumentGetCurrentVersion(document);
            }
        }

        /// <summary>
        /// ValidateError is called with this method's own name, so the operation name passed along
        /// identifies DocumentGetLatestVersion.
        /// </summary>
        public DmsVersion DocumentGetLatestVersion(DmsDocument document)
        {
            ValidateError(document, "DocumentGetLatestVersion");

            using (var dms = EndPointToRepository(document.DmsRepositoryName))
            {
                return dms.DocumentGetLatestVersion(document);
            }
        }

        /// <summary>
        /// Forwards a batch of documents together with a second list to a single backend. The
        /// backend is chosen from the first document only. For example, with three documents whose
        /// first has DmsRepositoryName "A", the whole call goes to backend "A", and the names of
        /// the other two are never read here.
        /// </summary>
        public void DocumentListAddRange(IList<DmsDocument> dmsDocuments, IList<DmsDocument> list)
        {
            // A null list and an empty list both fail here. The check must come before First(),
            // which would otherwise throw on an empty sequence.
            if (dmsDocuments == null || !dmsDocuments.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentListAddRange dmsDocuments is null");
                throw (new ArgumentException("Argument exception in DocumentListAddRange dmsDocuments is null"));
            }

            // Only the first element's name is checked. A null later element or a differing name
            // elsewhere in the list passes this method unchecked.
            if (string.IsNullOrEmpty(dmsDocuments.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentListAddRange dmsDocuments.First().DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in DocumentListAddRange dmsDocuments.First().DmsRepositoryName is null"));
            }

            // Looks up the first document's name again, so all three uses of First() refer to the
            // same element of the list.
            if (!EndPointToDriver.ContainsKey(dmsDocuments.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in DocumentListAddRange dmsDocuments.First().DmsRepositoryName is unknown: {dmsDocuments.First().DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in DocumentListAddRange dmsDocuments.First().DmsRepositoryName is unknown: " + dmsDocuments.First().DmsRepositoryName));
            }

            // The list parameter is passed through without any check, so null or empty handling
            // for it depends on the backend.
            using (var dms = EndPointToRepository(dmsDocuments.First().DmsRepositoryName))
            {
                dms.DocumentListAddRange(dmsDocuments, list);
            }
        }

        /// <summary>
        /// Deletes a document in its own backend. It uses inline checks in the fixed order of null,
        /// then empty name, then unknown name, so no backend handle is opened for an invalid
        /// request.
        /// </summary>
        public void DocumentDelete(DmsDocument document)
        {
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentDelete document is null");
                throw (new ArgumentException("Argument exception in DocumentDelete document is null"));
            }

            if (string.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentDelete document.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in DocumentDelete document.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in DocumentDelete document.DmsRepositoryName is unknown: {document.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in DocumentDelete document.DmsRepositoryName is unknown: " + document.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(document.DmsRepositoryName))
            {
                dms.DocumentDelete(document);
            }
        }

        /// <summary>
        /// Checks in new content from a stream as the next version and returns the resulting
        /// DmsVersion. The nextVersion argument is passed on unchanged, so the backend decides how
        /// the version number advances.
        /// </summary>
        public DmsVersion DocumentCheckIn(DmsDocument document, Stream bw, NextVersion nextVersion)
        {
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCheckIn document is null"); ;
                throw (new ArgumentException("Argument exception in DocumentCheckIn document is null"));
            }

            if (string.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCheckIn document.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in DocumentCheckIn document.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in DocumentCheckIn document.DmsRepositoryName is unknown: {document.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in DocumentCheckIn document.DmsRepositoryName is unknown: " + document.DmsRepositoryName));
            }

            // The stream is forwarded without being touched. Any position or disposal handling is
            // left to the caller and the backend.
            using (var dms = EndPointToRepository(document.DmsRepositoryName))
            {
                return dms.DocumentCheckIn(document, bw, nextVersion);
            }
        }

        /// <summary>
        /// Works like DocumentCheckIn but also passes a ContentType and returns a DmsRendition
        /// instead of a DmsVersion.
        /// </summary>
        public DmsRendition DocumentCheckInWithContentType(DmsDocument document, Stream bw, ContentType contentType, NextVersion nextVersion)
        {
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCheckInWithContentType document is null"); ;
                throw (new ArgumentException("Argument exception in DocumentCheckInWithContentType document is null"));
            }

            if (string.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCheckInWithContentType document.DmsRepositoryName is null");
                throw (new ArgumentException("Argument exception in DocumentCheckInWithContentType document.DmsRepositoryName is null"));
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error($"Argument exception in DocumentCheckInWithContentType document.DmsRepositoryName is unknown: {document.DmsRepositoryName}");
                throw (new ArgumentException("Argument exception in DocumentCheckInWithContentType document.DmsRepositoryName is unknown: " + document.DmsRepositoryName));
            }

            using (var dms = EndPointToRepository(document.DmsRepositoryName))
            {
                // The backend receives contentType before nextVersion, which is the same parameter
                // order this method's own signature uses.
                return dms.DocumentCheckInWithContentType(document, bw, contentType, nextVersion);
            }
        }
        #endregion
    }
}
