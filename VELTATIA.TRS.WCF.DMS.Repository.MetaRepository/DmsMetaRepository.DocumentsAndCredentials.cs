/*
 * Sends each document and security operation to the one backing repository that owns the request.
 * Every public method here runs the same steps in order: reject a missing main argument, reject a
 * missing repository name, reject a name that is not a key of EndPointToDriver, then get a
 * repository from EndPointToRepository inside a using block and forward the call unchanged.
 * Document methods read the repository name from the DmsDocument, while credential methods read it
 * from the first entry of the credential list. Each rejection is logged only when error logging is
 * enabled, but the ArgumentException is thrown either way.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Linq;
using System.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using FileInfo = VELTATIA.TRS.WCF.DMS.Domain.FileInfo;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    /// <summary>
    /// MetaRepository class. Here the main Enterprise Content Management functionality is made available on a abstract level.
    /// All functions that are available on IDmsRepository levels are availalble here too. They are just dedicated to the selected DmsRepository.
    /// <seealso cref="IDmsMetaRepository"/> resp. <seealso cref="IDmsRepository"/>
    /// </summary>
    public partial class DmsMetaRepository : IDmsMetaRepository
    {
        #region *** DmsMetaRepository: Document ***

        /// <summary>
        /// DocumentCheckOut
        /// <seealso cref="IDmsMetaRepository.DocumentCheckOut"/>
        /// </summary>
        public void DocumentCheckOut(DmsDocument document)
        {
            // The null check has to run first, because the next two checks read
            // document.DmsRepositoryName. A null document is reported as a plain
            // ArgumentException, not ArgumentNullException, so callers that catch by type must
            // catch ArgumentException.
            if (document == null)
            {
                // When error logging is switched off nothing is written, but the throw below still
                // runs, so behaviour towards the caller does not depend on the log level.
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCheckOut document is null");
                // The exception text matches the log text word for word, so a log line and a
                // caller-side error can be matched to each other.
                throw new ArgumentException("Argument exception in DocumentCheckOut document is null");
            }

            // IsNullOrEmpty treats an empty name like a null one. A document whose
            // DmsRepositoryName is "" is rejected here with the "is null" wording, so the lookup
            // below never receives a null or empty key.
            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCheckOut document.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in DocumentCheckOut document.DmsRepositoryName is null");
            }

            // The name must be a registered key of EndPointToDriver. For example, a document
            // naming "Archive" with no entry under that key is rejected here, and the unknown name
            // appears in both the log line and the exception message.
            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCheckOut document.DmsRepositoryName is unknown: " +
                              document.DmsRepositoryName);
                throw new ArgumentException("Argument exception in DocumentCheckOut document.DmsRepositoryName is unknown: " +
                                            document.DmsRepositoryName);
            }

            // The repository returned for the name is disposed when the using block ends, whether
            // the forwarded call returns or throws. Exceptions raised by the repository's
            // DocumentCheckOut reach the caller unchanged, because nothing here catches them.
            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                repo.DocumentCheckOut(document);
        }

        /// <summary>
        /// DocumentUndoCheckOut
        /// <seealso cref="IDmsMetaRepository.DocumentUndoCheckOut"/>
        /// </summary>
        public void DocumentUndoCheckOut(DmsDocument document)
        {
            // The checks run in the same order as in DocumentCheckOut: the document, then its
            // repository name, then its registration. Each failure throws before any repository is
            // obtained, so no repository is created for a bad request.
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentUndoCheckOut document is null");
                throw new ArgumentException("Argument exception in DocumentUndoCheckOut document is null");
            }

            // An empty string fails here too, with the same "is null" wording as a null name.
            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentUndoCheckOut document.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in DocumentUndoCheckOut document.DmsRepositoryName is null");
            }

            // Only a name present as a key in EndPointToDriver gets past this point. The
            // comparison uses whatever key matching that lookup applies.
            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentUndoCheckOut document.DmsRepositoryName is unknown: " +
                              document.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in DocumentUndoCheckOut document.DmsRepositoryName is unknown: " +
                    document.DmsRepositoryName);
            }

            // The undo is done by the owning repository, which the using block releases
            // afterwards, even if the undo throws.
            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                repo.DocumentUndoCheckOut(document);
        }

        /// <summary>
        /// DocumentRefresh
        /// <seealso cref="IDmsMetaRepository.DocumentRefresh"/>
        /// </summary>
        public void DocumentRefresh(DmsDocument document)
        {
            // The checks are the same as on the check-out and undo paths, so all three document
            // operations fail in the same way on bad input.
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentRefresh document is null");
                throw new ArgumentException("Argument exception in DocumentRefresh document is null");
            }

            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentRefresh document.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in DocumentRefresh document.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentRefresh document.DmsRepositoryName is unknown: " +
                              document.DmsRepositoryName);
                throw new ArgumentException("Argument exception in DocumentRefresh document.DmsRepositoryName is unknown: " +
                                            document.DmsRepositoryName);
            }

            // The call returns nothing, so the caller learns of a failure only through an
            // exception thrown from this line.
            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                repo.DocumentRefresh(document);
        }

        /// <summary>
        /// DocumentToImplicitLabel
        /// <seealso cref="IDmsMetaRepository.DocumentToImplicitLabel"/>
        /// </summary>
        public ImplicitLabel DocumentToImplicitLabel(DmsDocument document, string value)
        {
            // Only the document is checked here. The value argument reaches the repository as
            // given, even when it is null or empty, and plays no part in choosing the repository.
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentToImplicitLabel document is null");
                throw new ArgumentException("Argument exception in DocumentToImplicitLabel document is null");
            }

            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentToImplicitLabel document.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in DocumentToImplicitLabel document.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentToImplicitLabel document.DmsRepositoryName is unknown: " +
                              document.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in DocumentToImplicitLabel document.DmsRepositoryName is unknown: " +
                    document.DmsRepositoryName);
            }

            // Returning from inside the using block still disposes the repository. The
            // ImplicitLabel is computed first, and disposal happens before control goes back to
            // the caller.
            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                return repo.DocumentToImplicitLabel(document, value);
        }

        /// <summary>
        /// DocumentCreateRendition
        /// <seealso cref="IDmsMetaRepository.DocumentCreateRendition"/>
        /// </summary>
        public DmsRendition DocumentCreateRendition(DmsDocument document, FileInfo file, NextVersion nextVersion, ContentType contentType)
        {
            // file, nextVersion and contentType are forwarded without checks. Only the document is
            // validated, because only its repository name is needed to pick the target repository.
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCreateRendition document is null");
                throw new ArgumentException("Argument exception in DocumentCreateRendition document is null");
            }

            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCreateRendition document.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in DocumentCreateRendition document.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCreateRendition document.DmsRepositoryName is unknown: " +
                              document.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in DocumentCreateRendition document.DmsRepositoryName is unknown: " +
                    document.DmsRepositoryName);
            }

            // The rendition comes entirely from the selected repository. Its value is taken before
            // the using block disposes that repository.
            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                return repo.DocumentCreateRendition(document, file, nextVersion, contentType);
        }

        /// <summary>
        /// A variant of DocumentCreateRendition that passes an attribute list and a stream instead
        /// of a FileInfo. This method does not inspect attributes or bw, so null or empty values go
        /// to the repository as they are.
        /// </summary>
        public DmsRendition DocumentCreateRenditionWithAttributes(DmsDocument document, IList<DmsAttribute> attributes,
            NextVersion nextVersion, Stream bw, ContentType contentType)
        {
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCreateRenditionWithAttributes document is null");
                throw new ArgumentException(
                    "Argument exception in DocumentCreateRenditionWithAttributes document is null");
            }

            // Routing depends only on document.DmsRepositoryName. Any repository information on
            // the attributes is not looked at.
            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in DocumentCreateRenditionWithAttributes document.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in DocumentCreateRenditionWithAttributes document.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in DocumentCreateRenditionWithAttributes document.DmsRepositoryName is unknown: " +
                        document.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in DocumentCreateRenditionWithAttributes document.DmsRepositoryName is unknown: " +
                    document.DmsRepositoryName);
            }

            // This method does not read, rewind or close bw. It only passes the stream on with the
            // other arguments.
            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                return repo.DocumentCreateRenditionWithAttributes(document, attributes, nextVersion, bw, contentType);
        }

        /// <summary>
        /// This uses the same routing as the other rendition methods, with the content supplied as
        /// a Stream. The stream is not checked for null or readability before it is forwarded.
        /// </summary>
        public DmsRendition DocumentCreateRenditionWithStream(DmsDocument document, Stream stream, NextVersion nextVersion, ContentType contentType)
        {
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCreateRenditionWithStream document is null");
                throw new ArgumentException("Argument exception in DocumentCreateRenditionWithStream document is null");
            }

            // A document with no repository name cannot be routed, so the request stops here
            // before the stream is touched.
            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in DocumentCreateRenditionWithStream document.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in DocumentCreateRenditionWithStream document.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentCreateRenditionWithStream document.DmsRepositoryName is unknown: " +
                              document.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in DocumentCreateRenditionWithStream document.DmsRepositoryName is unknown: " +
                    document.DmsRepositoryName);
            }

            // This method neither reads nor closes the stream. Whatever happens to it happens
            // inside the repository call.
            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                return repo.DocumentCreateRenditionWithStream(document, stream, nextVersion, contentType);
        }

        /// <summary>
        /// Returns the Stream produced by the owning repository for this document and localPath.
        /// localPath is forwarded without checks, including when it is null or empty.
        /// </summary>
        public Stream DocumentGetDmsBinaryWriter(DmsDocument document, string localPath)
        {
            if (document == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentGetDmsBinaryWriter document is null");
                throw new ArgumentException("Argument exception in DocumentGetDmsBinaryWriter document is null");
            }

            // As in the other document methods, an empty repository name is treated the same as a
            // null one.
            if (String.IsNullOrEmpty(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in DocumentGetDmsBinaryWriter document.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in DocumentGetDmsBinaryWriter document.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(document.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in DocumentGetDmsBinaryWriter document.DmsRepositoryName is unknown: " +
                        document.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in DocumentGetDmsBinaryWriter document.DmsRepositoryName is unknown: " +
                    document.DmsRepositoryName);
            }

            using (var repo = EndPointToRepository(document.DmsRepositoryName))
                return repo.DocumentGetDmsBinaryWriter(document, localPath);
        }

        #endregion

        #region *** DmsMetaRepository: Security ***

        /// <summary>
        /// CredentialListAddRange
        /// <seealso cref="IDmsMetaRepository.CredentialListAddRange"/>
        /// </summary>
        public void CredentialListAddRange(IList<DmsCredential> credentialList, IList<DmsCredential> credentials)
        {
            // An empty list is rejected together with null, under the same "is null" message. The
            // routing below needs a first element to read the repository name from.
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in CredentialListAddRange credentialList is null");
                throw new ArgumentException("Argument exception in CredentialListAddRange credentialList is null");
            }

            // Only the first credential decides the repository. A list whose first entry names "A"
            // and whose second entry names "B" is sent entirely to repository "A", and the names
            // of later entries are never checked here.
            if (String.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListAddRange credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in CredentialListAddRange credentialList.First().DmsRepositoryName is null");
            }

            // The first entry's name must be a key of EndPointToDriver, as in the document
            // methods.
            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListAddRange credentialList.First().DmsRepositoryName is unknown: " +
                        credentialList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in CredentialListAddRange credentialList.First().DmsRepositoryName is unknown: " +
                    credentialList.First().DmsRepositoryName);
            }

            // The credentials to add are forwarded as given. They are not checked for null,
            // emptiness or a matching repository name, and both lists go to the same repository.
            using (var repo = EndPointToRepository(credentialList.First().DmsRepositoryName))
                repo.CredentialListAddRange(credentialList, credentials);
        }

        /// <summary>
        /// CredentialListValidate
        /// <seealso cref="IDmsMetaRepository.CredentialListValidate"/>
        /// </summary>
        public bool CredentialListValidate(IList<DmsCredential> credentialList, ISecureCredential credential, out IList<ILogEntry> logs)
        {
            // The checks mirror CredentialListAddRange: the list must be non-empty, the first
            // entry's repository name must be non-empty, and that name must be registered.
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in CredentialListValidate credentialList is null");
                throw new ArgumentException("Argument exception in CredentialListValidate credentialList is null");
            }

            // The name is read from the first entry. An empty name is rejected with the same
            // wording as a null one.
            if (String.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListValidate credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in CredentialListValidate credentialList.First().DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListValidate credentialList.First().DmsRepositoryName is unknown: " +
                        credentialList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in CredentialListValidate credentialList.First().DmsRepositoryName is unknown: " +
                    credentialList.First().DmsRepositoryName);
            }

            // logs is assigned only by the repository call. Every earlier exit is a throw, so the
            // out parameter needs no default value here. The boolean result is passed back
            // unchanged.
            using (var repo = EndPointToRepository(credentialList.First().DmsRepositoryName))
                return (repo.CredentialListValidate(credentialList, credential, out logs));
        }

        /// <summary>
        /// CredentialListIsAllowed
        /// <seealso cref="IDmsMetaRepository.CredentialListIsAllowed"/>
        /// </summary>
        public bool CredentialListIsAllowed(IList<DmsCredential> credentialList, string path, DmsRights right)
        {
            // Routing again uses the first list entry. path and right are forwarded without
            // checks.
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in CredentialListIsAllowed credentialList is null");
                throw new ArgumentException("Argument exception in CredentialListIsAllowed credentialList is null");
            }

            if (String.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListIsAllowed credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowed credentialList.First().DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListIsAllowed credentialList.First().DmsRepositoryName is unknown: " +
                        credentialList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowed credentialList.First().DmsRepositoryName is unknown: " +
                    credentialList.First().DmsRepositoryName);
            }

            // This returns the repository's answer as it is. Apart from the argument checks, this
            // method adds no rule of its own, so a false result comes from the repository.
            using (var repo = EndPointToRepository(credentialList.First().DmsRepositoryName))
                return repo.CredentialListIsAllowed(credentialList, path, right);
        }

        /// <summary>
        /// CredentialListIsAllowedWithObjectId
        /// <seealso cref="IDmsMetaRepository.CredentialListIsAllowedWithObjectId"/>
        /// </summary>
        public bool CredentialListIsAllowedWithObjectId(IList<DmsCredential> credentialList, string volume,
            string objectID, DmsRights right)
        {
            // Only the credential list is checked. volume and objectID may be null or empty here
            // and are passed on to the repository.
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in CredentialListIsAllowedWithObjectId credentialList is null");
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowedWithObjectId credentialList is null");
            }

            // Without a repository name on the first entry no repository can be chosen, so the
            // request is refused before volume or objectID are used.
            if (String.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListIsAllowedWithObjectId credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowedWithObjectId credentialList.First().DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListIsAllowedWithObjectId credentialList.First().DmsRepositoryName is unknown: " +
                        credentialList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowedWithObjectId credentialList.First().DmsRepositoryName is unknown: " +
                    credentialList.First().DmsRepositoryName);
            }

            // The volume and objectID pair is resolved by the selected repository, not here. The
            // repository is disposed after the result is computed.
            using (var repo = EndPointToRepository(credentialList.First().DmsRepositoryName))
                return repo.CredentialListIsAllowedWithObjectId(credentialList, volume, objectID, right);
        }

        /// <summary>
        /// CredentialListIsAllowedWithPath
        /// <seealso cref="IDmsMetaRepository.CredentialListIsAllowedWithPath"/>
        /// </summary>
        public bool CredentialListIsAllowedWithPath(IList<DmsCredential> credentialList, ISecureCredential credential,
            string path, DmsRights right)
        {
            // This method takes both the credential list and a single ISecureCredential. Only the
            // list is validated and used for routing, and credential is forwarded even if it is
            // null.
            if (credentialList == null || !credentialList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in CredentialListIsAllowedWithPath credentialList is null");
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowedWithPath credentialList is null");
            }

            if (String.IsNullOrEmpty(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListIsAllowedWithPath credentialList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowedWithPath credentialList.First().DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(credentialList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error(
                        "Argument exception in CredentialListIsAllowedWithPath credentialList.First().DmsRepositoryName is unknown: " +
                        credentialList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in CredentialListIsAllowedWithPath credentialList.First().DmsRepositoryName is unknown: " +
                    credentialList.First().DmsRepositoryName);
            }

            // The result is computed before the using block disposes the repository, so the caller
            // receives it after that repository has been released.
            using (var repo = EndPointToRepository(credentialList.First().DmsRepositoryName))
                return repo.CredentialListIsAllowedWithPath(credentialList, credential, path, right);
        }

        #endregion
    }
}
