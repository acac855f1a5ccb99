/*
 * Routes folder, document-creation, version-selection and trash operations to a per-repository
 * backend, chosen by the DmsRepositoryName carried on the folder or file argument. Every method
 * here runs the same three guards in the same order: it rejects a null argument, then a null or
 * empty repository name, then a name that is not a key of EndPointToDriver. Each rejection is
 * logged at error level and then thrown as ArgumentException. Only after all three pass does the
 * method get an instance from EndPointToRepository inside a using block, forward the call with its
 * arguments unchanged, and return that call's result. The instance is disposed when the block
 * exits, so nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository
    {
        /// <summary>
        /// Returns the documents of the given folder as produced by the repository that the
        /// folder's DmsRepositoryName selects. This layer only validates and routes. It does not
        /// filter, sort or copy the list it returns.
        /// </summary>
        public System.Collections.Generic.IList<VELTATIA.TRS.WCF.DMS.Domain.DmsDocument> FolderGetDocuments(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder)
        {
            // The null check must come first, because the next two checks read
            // folder.DmsRepositoryName. Without it a null folder would fail with a
            // NullReferenceException instead of the ArgumentException that callers get here.
            if (folder == null)
            {
                // IsErrorEnabled only controls whether the message is written. The throw on the
                // next line happens either way, so turning error logging off changes what is
                // recorded but not the control flow.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetDocuments folder is null");
                throw new ArgumentException("Argument exception in FolderGetDocuments folder is null");
            }

            // IsNullOrEmpty treats an empty name the same as null. For example, a folder whose
            // DmsRepositoryName is "" is rejected here with this message and never reaches the
            // lookup below.
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetDocuments folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderGetDocuments folder.DmsRepositoryName is null");
            }

            // The name is checked against EndPointToDriver, while the instance itself comes from
            // EndPointToRepository, so this key check decides which names the method accepts. For
            // example, a name "X" that is not a key gets "X" appended to both the log line and the
            // exception message.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetDocuments folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderGetDocuments folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // A new instance is obtained on each call. The using block disposes it on every exit
            // path, including when the forwarded call throws.
            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The return expression is evaluated before Dispose runs, so the caller gets
                // whatever object the repository call produced. An exception from that call passes
                // through unwrapped, after disposal.
                return dmsRepository.FolderGetDocuments(folder);
            }
        }

        /// <summary>
        /// Creates a folder under the given folder through the repository that the folder's
        /// DmsRepositoryName selects. Only the folder is validated here. The path string is
        /// forwarded without any null or empty check, so how it is interpreted or rejected depends
        /// on the selected repository.
        /// </summary>
        public VELTATIA.TRS.WCF.DMS.Domain.DmsFolder FolderCreateFolder(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string path)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolder folder is null");
                throw new ArgumentException("Argument exception in FolderCreateFolder folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolder folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateFolder folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolder folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateFolder folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderCreateFolder(folder, path);
            }
        }

        /// <summary>
        /// Batch form of folder creation. The whole paths list goes to one repository, the one
        /// named by the parent folder, in a single call. The list reference is passed as given,
        /// without a copy and without checks, so a null or empty list reaches the repository
        /// unchanged. The result is whatever list that call returns.
        /// </summary>
        public System.Collections.Generic.IList<VELTATIA.TRS.WCF.DMS.Domain.DmsFolder> FolderCreateFolders(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, System.Collections.Generic.List<string> paths)
        {
            // These guards use the same rules as the single-path method. Only the parent folder
            // and its repository name are checked before routing.
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolder folder is null");
                throw new ArgumentException("Argument exception in FolderCreateFolder folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolder folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateFolder folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolder folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateFolder folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderCreateFolders(folder, paths);
            }
        }

        /// <summary>
        /// Creates a folder with an explicit native type through the selected repository. Both name
        /// and nativeType are forwarded as received. This method does not validate them or map them
        /// to any other value.
        /// </summary>
        public VELTATIA.TRS.WCF.DMS.Domain.DmsFolder FolderCreateFolderWithNativeType(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string name, string nativeType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolderWithNativeType folder is null");
                throw new ArgumentException("Argument exception in FolderCreateFolderWithNativeType folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolderWithNativeType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateFolderWithNativeType folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateFolderWithNativeType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateFolderWithNativeType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderCreateFolderWithNativeType(folder, name, nativeType);
            }
        }

        /// <summary>
        /// Creates a document under the folder at the given path with the given DocumentType.
        /// Routing depends only on folder.DmsRepositoryName. The DocumentType value and the path
        /// are passed through untouched.
        /// </summary>
        public VELTATIA.TRS.WCF.DMS.Domain.DmsDocument FolderCreateDocument(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string path, VELTATIA.TRS.WCF.DMS.Domain.DocumentType documentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateDocument folder is null");
                throw new ArgumentException("Argument exception in FolderCreateDocument folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateDocument folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderCreateDocument folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderCreateDocument folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderCreateDocument folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderCreateDocument(folder, path, documentType);
            }
        }

        /// <summary>
        /// Renames the folder through the repository it belongs to and returns the DmsFolder that
        /// call produces. The caller should use that returned object rather than assume the
        /// argument was updated, since this layer changes neither. newName is not checked here.
        /// </summary>
        public VELTATIA.TRS.WCF.DMS.Domain.DmsFolder FolderRename(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string newName)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderRename folder is null");
                throw new ArgumentException("Argument exception in FolderRename folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderRename folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderRename folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderRename folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderRename folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderRename(folder, newName);
            }
        }

        /// <summary>
        /// Copies the listed objects into desFolder and returns the string list produced by the
        /// repository. Routing uses only desFolder.DmsRepositoryName. sourceVolume is a plain
        /// string that plays no part in choosing the instance. For example, with a destination name
        /// of "B", the instance for "B" receives sourceVolume, listObjectId and
        /// isDeleteSourceObject exactly as given.
        /// </summary>
        public System.Collections.Generic.List<string> CopyToFolder(string sourceVolume, System.Collections.Generic.List<string> listObjectId, VELTATIA.TRS.WCF.DMS.Domain.DmsFolder desFolder, bool isDeleteSourceObject)
        {
            // Only the destination folder is guarded. listObjectId and sourceVolume may be null or
            // empty when they are forwarded, and isDeleteSourceObject is passed on without this
            // layer acting on it.
            if (desFolder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in CopyToFolder desFolder is null");
                throw new ArgumentException("Argument exception in CopyToFolder desFolder is null");
            }

            if (string.IsNullOrEmpty(desFolder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in CopyToFolder desFolder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in CopyToFolder desFolder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(desFolder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in CopyToFolder desFolder.DmsRepositoryName is unknown: " + desFolder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in CopyToFolder desFolder.DmsRepositoryName is unknown: " + desFolder.DmsRepositoryName);
            }

            // Because the instance is chosen from the destination, the whole copy is carried out
            // by the destination's repository. Whether the source objects are deleted is left to
            // that call.
            using (var dmsRepository = EndPointToRepository(desFolder.DmsRepositoryName))
            {
                return dmsRepository.CopyToFolder(sourceVolume, listObjectId, desFolder, isDeleteSourceObject);
            }
        }

        /// <summary>
        /// Retrieves trashed objects for the folder from its repository, returned as DmsObject
        /// entries. The type string is passed through as a filter argument without validation, so a
        /// null or empty type reaches the repository as is.
        /// </summary>
        public System.Collections.Generic.IList<VELTATIA.TRS.WCF.DMS.Domain.DmsObject> TrashRetrieve(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string type)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashRetrieve folder is null");
                throw new ArgumentException("Argument exception in TrashRetrieve folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashRetrieve folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in TrashRetrieve folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashRetrieve folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in TrashRetrieve folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.TrashRetrieve(folder, type);
            }
        }

        /// <summary>
        /// Restores a trashed file. The argument here is a DmsFile rather than a folder, but the
        /// same three guards apply to file.DmsRepositoryName. The bool comes straight from the
        /// repository call. This layer never returns false itself, because its own rejections are
        /// always exceptions.
        /// </summary>
        public bool TrashRestore(VELTATIA.TRS.WCF.DMS.Domain.DmsFile file)
        {
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashRestore folder is null");
                throw new ArgumentException("Argument exception in TrashRestore folder is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashRestore folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in TrashRestore folder.DmsRepositoryName is null");
            }

            // An unknown repository name makes the restore fail with an exception before any
            // instance is created, so no restore is attempted.
            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashRestore folder.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in TrashRestore folder.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(file.DmsRepositoryName))
            {
                return dmsRepository.TrashRestore(file);
            }
        }

        /// <summary>
        /// Permanently erases a trashed file through the repository that file.DmsRepositoryName
        /// selects. As with restore, a false result can only come from the repository. Invalid
        /// arguments here end in ArgumentException instead.
        /// </summary>
        public bool TrashErase(VELTATIA.TRS.WCF.DMS.Domain.DmsFile file)
        {
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashErase folder is null");
                throw new ArgumentException("Argument exception in TrashErase folder is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashErase folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in TrashErase folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in TrashErase folder.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in TrashErase folder.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            // The instance is disposed after the erase call returns or throws, so each erase uses
            // its own short-lived instance.
            using (var dmsRepository = EndPointToRepository(file.DmsRepositoryName))
            {
                return dmsRepository.TrashErase(file);
            }
        }

        /// <summary>
        /// Returns the current versions found for the path within the folder, as a DmsVersion list
        /// from the selected repository. The path is forwarded unchecked, and an empty result is
        /// returned as is.
        /// </summary>
        public System.Collections.Generic.IList<VELTATIA.TRS.WCF.DMS.Domain.DmsVersion> FolderSelectCurrentVersions(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string path)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectCurrentVersions folder is null");
                throw new ArgumentException("Argument exception in FolderSelectCurrentVersions folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectCurrentVersions folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectCurrentVersions folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectCurrentVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectCurrentVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectCurrentVersions(folder, path);
            }
        }

        /// <summary>
        /// Same routing as the previous method with an extra DocumentType argument, which is
        /// forwarded without conversion. The choice of repository does not depend on the document
        /// type, only on folder.DmsRepositoryName.
        /// </summary>
        public System.Collections.Generic.IList<VELTATIA.TRS.WCF.DMS.Domain.DmsVersion> FolderSelectCurrentVersionsWithDocumentType(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string path, VELTATIA.TRS.WCF.DMS.Domain.DocumentType documentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectCurrentVersionsWithDocumentType folder is null");
                throw new ArgumentException("Argument exception in FolderSelectCurrentVersionsWithDocumentType folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectCurrentVersionsWithDocumentType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectCurrentVersionsWithDocumentType folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectCurrentVersionsWithDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectCurrentVersionsWithDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectCurrentVersionsWithDocumentType(folder, path, documentType);
            }
        }

        /// <summary>
        /// Single-result form of the current-version query. It returns one DmsVersion from the
        /// repository. What is returned when nothing matches, or when several do, is decided by the
        /// repository call, since this layer returns its result unchanged.
        /// </summary>
        public VELTATIA.TRS.WCF.DMS.Domain.DmsVersion FolderSelectSingleCurrentVersion(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string path)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleCurrentVersion folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentVersion folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleCurrentVersion folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentVersion folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleCurrentVersion folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentVersion folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectSingleCurrentVersion(folder, path);
            }
        }

        /// <summary>
        /// Single-result query narrowed by DocumentType. The guards and disposal are the same as in
        /// the other methods. path and documentType go to the repository in the same order they
        /// were received.
        /// </summary>
        public VELTATIA.TRS.WCF.DMS.Domain.DmsVersion FolderSelectSingleCurrentVersionWithDocumentType(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string path, VELTATIA.TRS.WCF.DMS.Domain.DocumentType documentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleCurrentVersionWithDocumentType folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentVersionWithDocumentType folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleCurrentVersionWithDocumentType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentVersionWithDocumentType folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleCurrentVersionWithDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleCurrentVersionWithDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectSingleCurrentVersionWithDocumentType(folder, path, documentType);
            }
        }

        /// <summary>
        /// Selects documents in the folder that match the path and DocumentType, and returns the
        /// repository's list unchanged. Only the folder is validated. path and documentType are not
        /// checked here.
        /// </summary>
        public System.Collections.Generic.IList<VELTATIA.TRS.WCF.DMS.Domain.DmsDocument> FolderSelectDocuments(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string path, VELTATIA.TRS.WCF.DMS.Domain.DocumentType documentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectDocuments folder is null");
                throw new ArgumentException("Argument exception in FolderSelectDocuments folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectDocuments folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectDocuments folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectDocuments folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectDocuments folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectDocuments(folder, path, documentType);
            }
        }

        /// <summary>
        /// Content-type variant of the document selection. Its second parameter is objectName
        /// rather than a path, and it is forwarded in that position along with documentType and
        /// contentType. The repository instance is disposed after the list is returned, as in every
        /// other method here.
        /// </summary>
        public System.Collections.Generic.IList<VELTATIA.TRS.WCF.DMS.Domain.DmsDocument> FolderSelectDocumentsWithContentType(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder, string objectName, VELTATIA.TRS.WCF.DMS.Domain.DocumentType documentType, VELTATIA.TRS.WCF.DMS.Domain.ContentType contentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectDocumentsWithContentType folder is null");
                throw new ArgumentException("Argument exception in FolderSelectDocumentsWithContentType folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectDocumentsWithContentType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectDocumentsWithContentType folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectDocumentsWithContentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectDocumentsWithContentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectDocumentsWithContentType(folder, objectName, documentType, contentType);
            }
        }
    }
}
