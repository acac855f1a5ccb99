/*
 * Routes folder-level queries and a folder delete to the back-end repository named by the folder's
 * DmsRepositoryName. Each public method runs the same three guards in order: folder not null,
 * repository name not null or empty, and name present as a key in EndPointToDriver. A failed guard
 * is logged at error level and raised as an ArgumentException. Once the guards pass,
 * EndPointToRepository opens a repository for that name inside a using block, and the method of
 * the same name is called on it with the caller's arguments passed through unchanged. Its result
 * is returned and the repository is disposed, so no repository object is kept between calls in
 * this part of the class.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
    {
        /// <summary>
        /// Forwards a current-version query for primary renditions. Only folder is checked here;
        /// fields, customColumns and versionsSameRow reach the repository exactly as given,
        /// including null.
        /// </summary>
        public IList<DmsDocumentInfo> FolderGetCurrentVersionPrimaryRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            // The folder check has to come first because every later guard reads
            // folder.DmsRepositoryName. On a null folder that read would raise a
            // NullReferenceException instead of the ArgumentException callers get here.
            if (folder == null)
            {
                // The IsErrorEnabled test skips writing the entry when error logging is off. The
                // exception is thrown either way, so what callers see does not depend on log
                // configuration.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionPrimaryRenditionInfos folder is null");
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionPrimaryRenditionInfos folder is null");
            }

            // IsNullOrEmpty rejects both a null and an empty name, so "" stops here rather than
            // reaching the key lookup. A name made only of spaces passes this guard and is left to
            // the ContainsKey check below.
            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionPrimaryRenditionInfos folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionPrimaryRenditionInfos folder.DmsRepositoryName is null");
            }

            // EndPointToDriver acts as the register of accepted repository names. A name missing
            // from its keys fails here before EndPointToRepository is called, so no repository is
            // opened for it. Matching follows that collection's own key comparison.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                // Unlike the two earlier messages, this one includes the rejected name. A caller
                // can therefore tell from the log which value failed the lookup.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionPrimaryRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionPrimaryRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // The using block disposes the opened repository as control leaves it. This happens on
            // a normal return and also when the forwarded call throws; in that case the exception
            // reaches the caller after disposal.
            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The return expression is evaluated before Dispose runs, so the list handed back
                // is whatever the repository produced while it was still open.
                return dmsRepository.FolderGetCurrentVersionPrimaryRenditionInfos(folder, fields, customColumns, versionsSameRow);
            }
        }

        /// <summary>
        /// Has the same guard sequence and disposal as the primary-rendition variant. The only
        /// difference is the repository method it forwards to.
        /// </summary>
        public IList<DmsDocumentInfo> FolderGetCurrentVersionAllRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionAllRenditionInfos folder is null");
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionAllRenditionInfos folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionAllRenditionInfos folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionAllRenditionInfos folder.DmsRepositoryName is null");
            }

            // Each method repeats these lookups rather than sharing a helper. A change to the
            // accepted names or to the message wording must therefore be made in every method of
            // this file.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionAllRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionAllRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // A repository is obtained for each call. Two consecutive calls for the same folder
            // each open and dispose their own instance.
            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderGetCurrentVersionAllRenditionInfos(folder, fields, customColumns, versionsSameRow);
            }
        }

        /// <summary>
        /// Takes an extra contentTypes list ahead of fields. That list is not checked for null or
        /// emptiness here, so how an empty list is treated is decided by the repository.
        /// </summary>
        public IList<DmsDocumentInfo> FolderGetCurrentVersionRenditionInfos(DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionRenditionInfos folder is null");
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionRenditionInfos folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionRenditionInfos folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionRenditionInfos folder.DmsRepositoryName is null");
            }

            // Reached only with a non-empty name, which is why the ContainsKey call cannot receive
            // a null key from this method.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetCurrentVersionRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderGetCurrentVersionRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The argument order matches this method's parameter order, with contentTypes
                // second. Reordering either signature means changing this call to match.
                return dmsRepository.FolderGetCurrentVersionRenditionInfos(folder, contentTypes, fields, customColumns, versionsSameRow);
            }
        }

        /// <summary>
        /// All-version counterpart of the primary-rendition query. Validation and disposal are
        /// identical, and versionsSameRow passes straight through without being interpreted here.
        /// </summary>
        public IList<DmsDocumentInfo> FolderGetAllVersionPrimaryRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionPrimaryRenditionInfos folder is null");
                throw new ArgumentException("Argument exception in FolderGetAllVersionPrimaryRenditionInfos folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionPrimaryRenditionInfos folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderGetAllVersionPrimaryRenditionInfos folder.DmsRepositoryName is null");
            }

            // An unknown name raises the same ArgumentException type as a missing folder, so
            // callers can tell the cases apart only by the message text.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionPrimaryRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderGetAllVersionPrimaryRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // Whatever the repository returns, including null or an empty list, is passed back
                // to the caller as is.
                return dmsRepository.FolderGetAllVersionPrimaryRenditionInfos(folder, fields, customColumns, versionsSameRow);
            }
        }

        /// <summary>
        /// All-version query that forwards to FolderGetAllVersionAllRenditionInfos. It keeps the
        /// same four parameters, unchecked apart from folder.
        /// </summary>
        public IList<DmsDocumentInfo> FolderGetAllVersionAllRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionAllRenditionInfos folder is null");
                throw new ArgumentException("Argument exception in FolderGetAllVersionAllRenditionInfos folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionAllRenditionInfos folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderGetAllVersionAllRenditionInfos folder.DmsRepositoryName is null");
            }

            // The guard order is fixed: a folder with both a null name and an unknown name cannot
            // occur, because the empty check above throws first.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionAllRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderGetAllVersionAllRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // Exceptions from the repository are not caught or logged in this method. Only the
                // guard failures above are logged here.
                return dmsRepository.FolderGetAllVersionAllRenditionInfos(folder, fields, customColumns, versionsSameRow);
            }
        }

        /// <summary>
        /// All-version query filtered by a contentTypes list. Apart from the forwarded method name,
        /// it mirrors FolderGetCurrentVersionRenditionInfos step for step.
        /// </summary>
        public IList<DmsDocumentInfo> FolderGetAllVersionRenditionInfos(DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionRenditionInfos folder is null");
                throw new ArgumentException("Argument exception in FolderGetAllVersionRenditionInfos folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionRenditionInfos folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderGetAllVersionRenditionInfos folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderGetAllVersionRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderGetAllVersionRenditionInfos folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // The using variable is scoped to this block, so the repository cannot be reached
            // after the method returns.
            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderGetAllVersionRenditionInfos(folder, contentTypes, fields, customColumns, versionsSameRow);
            }
        }

        /// <summary>
        /// Returns version records rather than document infos. path, documentType and label are
        /// forwarded unvalidated, so a null or empty path is handled by the repository.
        /// </summary>
        public IList<DmsVersion> FolderSelectVersions(DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectVersions folder is null");
                throw new ArgumentException("Argument exception in FolderSelectVersions folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectVersions folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectVersions folder.DmsRepositoryName is null");
            }

            // Only folder.DmsRepositoryName decides which repository is opened. path plays no part
            // in routing, so a path naming another repository is still sent to this folder's one.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // All four arguments go through in their declared order. The folder instance
                // itself is passed on, not just its name.
                return dmsRepository.FolderSelectVersions(folder, path, documentType, label);
            }
        }

        /// <summary>
        /// Like FolderSelectVersions, but takes a list of Label values in place of one
        /// ImplicitLabel. The list is forwarded as given, with no check for null, empty or
        /// duplicate entries.
        /// </summary>
        public IList<DmsVersion> FolderSelectVersionsWithLabels(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectVersionsWithLabels folder is null");
                throw new ArgumentException("Argument exception in FolderSelectVersionsWithLabels folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectVersionsWithLabels folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectVersionsWithLabels folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectVersionsWithLabels folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectVersionsWithLabels folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectVersionsWithLabels(folder, path, documentType, labels);
            }
        }

        /// <summary>
        /// Returns a single DmsVersion. Whatever the repository does when nothing matches, whether
        /// it returns null or throws, reaches the caller unchanged.
        /// </summary>
        public DmsVersion FolderSelectSingleVersion(DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleVersion folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleVersion folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleVersion folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleVersion folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleVersion folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleVersion folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // Single-value methods dispose the repository the same way as list methods. The
            // returned DmsVersion is produced before disposal.
            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderSelectSingleVersion(folder, path, documentType, label);
            }
        }

        /// <summary>
        /// List-of-labels form of FolderSelectSingleVersion. It uses the same guards and forwards
        /// labels without checking them.
        /// </summary>
        public DmsVersion FolderSelectSingleVersionLabelList(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleVersionLabelList folder is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleVersionLabelList folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleVersionLabelList folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectSingleVersionLabelList folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectSingleVersionLabelList folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectSingleVersionLabelList folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The labels list is passed by reference, so the caller and the repository see the
                // same list object during the call.
                return dmsRepository.FolderSelectSingleVersionLabelList(folder, path, documentType, labels);
            }
        }

        /// <summary>
        /// Takes no documentType, so only path and contentType accompany the folder to the
        /// repository.
        /// </summary>
        public IList<DmsRendition> FolderSelectRenditionsNoDocumentType(DmsFolder folder, string path, ContentType contentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectRenditionsNoDocumentType folder is null");
                throw new ArgumentException("Argument exception in FolderSelectRenditionsNoDocumentType folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectRenditionsNoDocumentType folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectRenditionsNoDocumentType folder.DmsRepositoryName is null");
            }

            // Each method checks the name again rather than trusting an earlier call, since the
            // folder passed in may differ from call to call.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectRenditionsNoDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectRenditionsNoDocumentType folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // Returns rendition records, unlike the version and document-info methods above.
                return dmsRepository.FolderSelectRenditionsNoDocumentType(folder, path, contentType);
            }
        }

        /// <summary>
        /// Rendition query that also passes a documentType. The three extra parameters are not
        /// validated here.
        /// </summary>
        public IList<DmsRendition> FolderSelectRenditions(DmsFolder folder, string path, DocumentType documentType, ContentType contentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectRenditions folder is null");
                throw new ArgumentException("Argument exception in FolderSelectRenditions folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectRenditions folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderSelectRenditions folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderSelectRenditions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderSelectRenditions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // documentType and contentType are passed in that order, matching this method's
                // signature.
                return dmsRepository.FolderSelectRenditions(folder, path, documentType, contentType);
            }
        }

        /// <summary>
        /// The only method in this file without a result. It forwards the delete together with the
        /// recursive flag.
        /// </summary>
        public void FolderDelete(DmsFolder folder, bool recursive)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderDelete folder is null");
                throw new ArgumentException("Argument exception in FolderDelete folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderDelete folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderDelete folder.DmsRepositoryName is null");
            }

            // This guard runs before EndPointToRepository is called. With a misnamed repository,
            // nothing is opened and no delete is forwarded.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderDelete folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderDelete folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // If the repository's delete throws, the exception propagates after disposal. This
                // method does not log it or undo anything.
                dmsRepository.FolderDelete(folder, recursive);
            }
        }

        /// <summary>
        /// Yields a bool from the repository. The guards never produce false; they throw instead,
        /// so false can only be the repository's own answer.
        /// </summary>
        public bool FolderContains(DmsFolder folder, string path, DocumentType documentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderContains folder is null");
                throw new ArgumentException("Argument exception in FolderContains folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderContains folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderContains folder.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderContains folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderContains folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            // Like every other method here, one repository is opened for a single query.
            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderContains(folder, path, documentType);
            }
        }

        /// <summary>
        /// Label-filtered form of FolderContains. The labels list reaches the repository unchecked,
        /// whether it is null, empty or holds duplicates.
        /// </summary>
        public bool FolderContainsWithLabels(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderContainsWithLabels folder is null");
                throw new ArgumentException("Argument exception in FolderContainsWithLabels folder is null");
            }

            if (string.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderContainsWithLabels folder.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FolderContainsWithLabels folder.DmsRepositoryName is null");
            }

            // The name in the message is taken from the folder as given, so an empty or odd name
            // can be seen in the log when the lookup fails.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FolderContainsWithLabels folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FolderContainsWithLabels folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }

            using (var dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The boolean is returned before the using block disposes the repository, so the
                // answer reflects the repository's state at the time of the call.
                return dmsRepository.FolderContainsWithLabels(folder, path, documentType, labels);
            }
        }
    }
}
