/*
 * Routes folder, file and object operations to the driver named by the argument's
 * DmsRepositoryName, after checking that name. Every public method here runs the same three-step
 * guard: the folder, file or object must be non-null, its DmsRepositoryName must be non-empty, and
 * that name must be a key of EndPointToDriver. Any failure is logged at error level when that
 * level is enabled, and is then thrown as ArgumentException. A call that passes opens a repository
 * through EndPointToRepository, forwards every argument unchanged, returns the driver's result,
 * and disposes the repository when the using block ends. Apart from the shared EndPointToDriver
 * map and the Log, nothing here holds state between calls.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using FileInfo = VELTATIA.TRS.WCF.DMS.Domain.FileInfo;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository
    {
        #region Public Member Functions

        /// <summary>
        /// Returns the driver's single document in folder that matches objectName, documentType and
        /// contentType. Only folder is checked here, so objectName reaches the driver as given,
        /// even when it is null or empty.
        /// </summary>
        public DmsDocument FolderSelectSingleDocumentWithContentType(DmsFolder folder, string objectName, DocumentType documentType, ContentType contentType)
        {
            // The null check must come first. The next two checks read folder.DmsRepositoryName
            // and would otherwise fail with a NullReferenceException instead of the logged
            // ArgumentException.
            if (folder == null)
            {
                // The IsErrorEnabled guard controls only whether the message is written. The throw
                // below happens either way, so turning error logging off never changes what the
                // caller sees.
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleDocumentWithContentType folder is null");
                // The exception carries the same text that was just logged. A caller's error
                // message can therefore be matched to the log entry word for word.
                throw new ArgumentException("Argument exception in FolderSelectSingleDocumentWithContentType folder is null");
            }
            // IsNullOrEmpty rejects both null and an empty name. A whitespace-only name such as a
            // single space passes this check and is left to the EndPointToDriver lookup below.
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleDocumentWithContentType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleDocumentWithContentType folder.DmsRepositoryName is null");
            }
            // Only names that are keys of EndPointToDriver are accepted. For example, a folder
            // whose DmsRepositoryName is "Archive" with no such key gets a log entry and an
            // exception that both end in "is unknown: Archive". No repository is opened in that
            // case.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleDocumentWithContentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleDocumentWithContentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // EndPointToRepository returns a disposable repository for the checked name. The using
            // block disposes it when the call returns or throws, so each repository lives for this
            // one operation only.
            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The result is computed before repo is disposed and is returned as is. Exceptions
                // from the driver are neither caught nor logged here; they reach the caller after
                // the repository has been disposed.
                return repo.FolderSelectSingleDocumentWithContentType(folder, objectName, documentType, contentType);
            }
        }

        /// <summary>
        /// Same guard and delegation as FolderSelectSingleDocumentWithContentType, but the document
        /// is found by path and documentType without a content type. path is passed through without
        /// any check.
        /// </summary>
        public DmsDocument FolderSelectSingleDocument(DmsFolder folder, string path, DocumentType documentType)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleDocument folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleDocument folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleDocument folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleDocument folder.DmsRepositoryName is null");
            }
            // A non-empty name with no key in EndPointToDriver stops here. EndPointToRepository
            // therefore only ever receives a name that passed this lookup.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleDocument folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleDocument folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // The return statement sits inside the using block. C# evaluates the return value
            // first and disposes repo afterwards, so the returned DmsDocument outlives the
            // repository that produced it.
            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderSelectSingleDocument(folder, path, documentType);
            }
        }

        /// <summary>
        /// Resolves a single folder from folder and path through the driver. Which driver serves
        /// the call depends only on folder.DmsRepositoryName, never on path.
        /// </summary>
        public DmsFolder FolderSelectSingleFolder(DmsFolder folder, string path)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleFolder folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleFolder folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleFolder folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleFolder folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleFolder folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleFolder folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderSelectSingleFolder(folder, path);
            }
        }

        /// <summary>
        /// labels and contentType are forwarded untouched. A null or empty labels list is not
        /// rejected here, so how labels narrow the rendition lookup is decided entirely by the
        /// driver.
        /// </summary>
        public DmsRendition FolderSelectSingleRendition(DmsFolder folder, string objectName, DocumentType documentType, IList<Label> labels, ContentType contentType)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleRendition folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleRendition folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleRendition folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleRendition folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleRendition folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleRendition folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // The choice of repository depends on folder alone. labels, documentType and
            // contentType play no part in which driver handles the lookup.
            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderSelectSingleRendition(folder, objectName, documentType, labels, contentType);
            }
        }

        /// <summary>
        /// FileInfo here is the domain type aliased at the top of the file, not System.IO.FileInfo,
        /// even though System.IO is imported for Stream. file, objectName, nextVersion and
        /// contentType are not checked here and go straight to the driver.
        /// </summary>
        public DmsRendition FolderCreateRenditionWithContentType(DmsFolder folder, FileInfo file, string objectName, DocumentType documentType, NextVersion nextVersion, ContentType contentType)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithContentType folder is null");
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithContentType folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithContentType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithContentType folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithContentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithContentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // The repository is disposed after the creation call returns, whether that call
            // succeeded or threw.
            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderCreateRenditionWithContentType(folder, file, objectName, documentType, nextVersion, contentType);
            }
        }

        /// <summary>
        /// Path-based counterpart of FolderCreateRenditionWithContentType, with no content type.
        /// Only folder is checked, so a null file or path is left for the driver to handle.
        /// </summary>
        public DmsRendition FolderCreateRendition(DmsFolder folder, FileInfo file, string path, DocumentType documentType, NextVersion nextVersion)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRendition folder is null");
                throw new ArgumentException("Argument exception in FolderCreateRendition folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRendition folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateRendition folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRendition folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateRendition folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderCreateRendition(folder, file, path, documentType, nextVersion);
            }
        }

        /// <summary>
        /// stream is handed to the driver without being opened, rewound or disposed here. Only the
        /// repository is disposed by the using block, so the caller still owns stream and must
        /// close it after the call.
        /// </summary>
        public DmsRendition FolderCreateRenditionWithStream(DmsFolder folder, Stream stream, string path, DocumentType documentType, NextVersion nextVersion)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithStream folder is null");
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithStream folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithStream folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithStream folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithStream folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithStream folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The driver reads stream from whatever position the caller left it at, because
                // nothing here seeks before the hand-off.
                return repo.FolderCreateRenditionWithStream(folder, stream, path, documentType, nextVersion);
            }
        }

        /// <summary>
        /// Takes the most parameters of any method here, seven in all. attributes, nextVersion, the
        /// content stream bw and contentType are forwarded in the same order to the driver method
        /// of the same name. Like stream above, bw is not disposed here.
        /// </summary>
        public DmsRendition FolderCreateRenditionWithAttributes(DmsFolder folder, string path, DocumentType documentType, IList<DmsAttribute> attributes, NextVersion nextVersion, Stream bw, ContentType contentType)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithAttributes folder is null");
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithAttributes folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithAttributes folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithAttributes folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderCreateRenditionWithAttributes folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateRenditionWithAttributes folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // A null or empty attributes list is not caught by the guard, so any rule about
            // required attributes must live in the driver.
            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderCreateRenditionWithAttributes(folder, path, documentType, attributes, nextVersion, bw, contentType);
            }
        }

        /// <summary>
        /// Same guard as the other folder methods. The driver looks up a rendition by path,
        /// restricted to documentType.
        /// </summary>
        public DmsRendition FolderSelectSingleCurrentRenditionWithDocumentType(DmsFolder folder, string path, DocumentType documentType)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleCurrentRenditionWithDocumentType folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentRenditionWithDocumentType folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleCurrentRenditionWithDocumentType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentRenditionWithDocumentType folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleCurrentRenditionWithDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentRenditionWithDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderSelectSingleCurrentRenditionWithDocumentType(folder, path, documentType);
            }
        }

        /// <summary>
        /// Variant of FolderSelectSingleCurrentRenditionWithDocumentType that passes only folder
        /// and path, so the driver receives no document type filter.
        /// </summary>
        public DmsRendition FolderSelectSingleCurrentRendition(DmsFolder folder, string path)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleCurrentRendition folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentRendition folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleCurrentRendition folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentRendition folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderSelectSingleCurrentRendition folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentRendition folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderSelectSingleCurrentRendition(folder, path);
            }
        }

        /// <summary>
        /// includeFiles and includeFolders are forwarded as two independent flags. Passing false
        /// for both is not rejected here; for example, a call with (folder, false, false) still
        /// reaches the driver, and its boolean comes back unchanged.
        /// </summary>
        public bool FolderHasChildren(DmsFolder folder, bool includeFiles, bool includeFolders)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderHasChildren folder is null");
                throw new ArgumentException("Argument exception in FolderHasChildren folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderHasChildren folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderHasChildren folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderHasChildren folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderHasChildren folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderHasChildren(folder, includeFiles, includeFolders);
            }
        }

        /// <summary>
        /// fileList is forwarded without a check, so a null or empty dictionary reaches the driver.
        /// The returned string comes straight from the driver and is not interpreted here.
        /// </summary>
        public string FolderDownloadFileCollection(DmsFolder folder, Dictionary<string, string> fileList)
        {
            if (folder == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderDownloadFileCollection folder is null");
                throw new ArgumentException("Argument exception in FolderDownloadFileCollection folder is null");
            }
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderDownloadFileCollection folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderDownloadFileCollection folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FolderDownloadFileCollection folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderDownloadFileCollection folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(folder.DmsRepositoryName))
            {
                return repo.FolderDownloadFileCollection(folder, fileList);
            }
        }

        /// <summary>
        /// The guard now checks file instead of folder: file must be non-null, with a non-empty
        /// DmsRepositoryName that is a key of EndPointToDriver. The logged and thrown messages name
        /// file accordingly.
        /// </summary>
        public IList<DmsAttribute> FileGetAttributes(DmsFile file)
        {
            if (file == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetAttributes file is null");
                throw new ArgumentException("Argument exception in FileGetAttributes file is null");
            }
            // The name checked here is the file's own DmsRepositoryName, so a file is routed by
            // its own repository name, independent of any folder.
            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetAttributes file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetAttributes file.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetAttributes file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetAttributes file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(file.DmsRepositoryName))
            {
                // The driver's attribute list is returned directly; this method does not copy it
                // or filter it.
                return repo.FileGetAttributes(file);
            }
        }

        /// <summary>
        /// Works on any DmsObjectInfo rather than only a folder or a file. The same three checks
        /// are applied to objInfo.DmsRepositoryName before the driver's ObjectGetAttributes is
        /// called.
        /// </summary>
        public IList<DmsAttribute> ObjectGetAttributes(DmsObjectInfo objInfo)
        {
            if (objInfo == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in ObjectGetAttributes objInfo is null");
                throw new ArgumentException("Argument exception in ObjectGetAttributes objInfo is null");
            }
            if (string.IsNullOrEmpty(objInfo.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in ObjectGetAttributes objInfo.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in ObjectGetAttributes objInfo.DmsRepositoryName is null");
            }
            // As in the other methods, an unknown name is appended to both the log text and the
            // exception text. This makes the rejected name visible to the caller without reading
            // the log.
            if (!EndPointToDriver.ContainsKey(objInfo.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in ObjectGetAttributes objInfo.DmsRepositoryName is unknown: " + objInfo.DmsRepositoryName);
                throw new ArgumentException("Argument exception in ObjectGetAttributes objInfo.DmsRepositoryName is unknown: " + objInfo.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(objInfo.DmsRepositoryName))
            {
                return repo.ObjectGetAttributes(objInfo);
            }
        }

        /// <summary>
        /// Returns the driver's list of compound children for file. The driver's result, whether
        /// empty or null, is passed back without any check.
        /// </summary>
        public IList<DmsFile> FileGetCompoundChildren(DmsFile file)
        {
            if (file == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetCompundChildren file is null");
                throw new ArgumentException("Argument exception in FileGetCompundChildren file is null");
            }
            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetCompundChildren file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetCompundChildren file.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetCompundChildren file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetCompundChildren file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            // Only file is passed to the driver, so which children come back is decided there from
            // the file object alone.
            using (var repo = EndPointToRepository(file.DmsRepositoryName))
            {
                return repo.FileGetCompoundChildren(file);
            }
        }

        /// <summary>
        /// Returns the driver's DmsVersion for file. Like every method here, it opens and disposes
        /// a repository on each call, so asking for the versions of many files repeats the guard,
        /// the lookup and the disposal for each one.
        /// </summary>
        public DmsVersion FileGetVersion(DmsFile file)
        {
            if (file == null)
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetVersion file is null");
                throw new ArgumentException("Argument exception in FileGetVersion file is null");
            }
            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetVersion file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetVersion file.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (DmsMetaRepository.Log.IsErrorEnabled)
                    DmsMetaRepository.Log.Error("Argument exception in FileGetVersion file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetVersion file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(file.DmsRepositoryName))
            {
                // The version object is returned from inside the using block and remains usable by
                // the caller after repo is disposed.
                return repo.FileGetVersion(file);
            }
        }

        #endregion Public Member Functions
    }
}
