/*
 * Routes file-level document operations to the repository that owns each file. Each public method
 * takes a DmsFile (copy and move also take a target DmsFolder) and resolves its DmsRepositoryName
 * against the EndPointToDriver map. It then forwards the call unchanged to an IDmsRepository
 * obtained from EndPointToRepository. Most methods repeat the same three guards (null file, empty
 * repository name, name missing from EndPointToDriver), each logging through log4net when error
 * logging is enabled and then throwing ArgumentException before any repository is opened. The
 * repository object is created per call in a using block and disposed when the forwarded call
 * returns or throws, so no repository instance is shared between calls.
 */
using System; 
using System.Collections.Generic; 
using System.IO; 

using log4net; 

using VELTATIA.TRS.WCF.DMS.Domain; 
using VELTATIA.TRS.WCF.DMS.Repository.Interface; 
using VELTATIA.TRS.WCF.DMS.ServiceObjects; 

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository 
{ 
    public partial class DmsMetaRepository :  
        IDmsMetaRepository,
        IDmsRepositoryCore,
        IDmsMetaExecute,
        IDisposable
    { 
        /// <summary> 
        /// Returns checksum key of the stream 
        /// </summary> 
        /// <param name="file"></param> 
        /// <returns></returns> 
        public string FileGetChecksumNoContentype(DmsFile file) 
        { 
            // The null test must come first, because every later guard reads
            // file.DmsRepositoryName and would otherwise fail with a NullReferenceException
            // instead of this logged ArgumentException.
            if (file == null) 
            { 
                // Logging is gated by IsErrorEnabled only to avoid writing when the level is off;
                // the throw on the next line happens whether or not the log line is written.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetChecksumNoContentype file is null"); 
                throw new ArgumentException("Argument exception in FileGetChecksumNoContentype file is null"); 
            } 

            // IsNullOrEmpty rejects both null and the empty string, so a file whose
            // DmsRepositoryName is "" fails here rather than at the map lookup below.
            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetChecksumNoContentype file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileGetChecksumNoContentype file.DmsRepositoryName is null"); 
            } 

            // Only names present as keys in EndPointToDriver are accepted, and the message appends
            // the offending name: a name "Archive" that is not in the map yields "...
            // file.DmsRepositoryName is unknown: Archive".
            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetChecksumNoContentype file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileGetChecksumNoContentype file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            // A fresh repository is obtained for this single call, and the using block disposes it
            // after the forwarded call. The checksum string is returned exactly as the repository
            // produced it.
            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                return repService.FileGetChecksumNoContentype(file);
            } 
        } 

        /// <summary>
        /// Returns file version base on label
        /// </summary>
        /// <param name="file"></param>
        /// <param name="versionLabel"></param>
        /// <returns></returns>
        public DmsFile FileGetFileVersionLabel(DmsFile file, string versionLabel)
        {
            // Same three guards as the checksum method, in the same order. versionLabel itself is
            // not checked at this layer and reaches the repository as given, including null or
            // empty.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileVersion file is null");
                throw new ArgumentException("Argument exception in FileGetFileVersion file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileVersion file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetFileVersion file.DmsRepositoryName is null");
            }

            // The lookup uses the same key that EndPointToRepository receives below, so a name
            // that passes here is the one used to open the repository.
            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileVersion file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetFileVersion file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // The returned DmsFile comes straight from the repository; this layer does not
                // alter it or fill in its DmsRepositoryName.
                return repService.FileGetFileVersionLabel(file, versionLabel);
            }
        }

        /// <summary>
        /// Return All File's Versions
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public IList<DmsFile> FileGetAllFilesVersion(DmsFile file)
        {
            // Guard sequence is identical to the other single-file methods: null file, then empty
            // name, then unknown name, each ending in ArgumentException.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetAllFilesVersion file is null");
                throw new ArgumentException("Argument exception in FileGetAllFilesVersion file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetAllFilesVersion file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetAllFilesVersion file.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileVersion file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetFileVersion file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // The list is handed back as the repository built it; this layer neither copies,
                // filters nor sorts it.
                return repService.FileGetAllFilesVersion(file);
            }
        }

        /// <summary>
        /// Return All FileVersion
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public IList<DmsVersion> FileGetAllVersions(DmsFile file)
        {
            // Differs from FileGetAllFilesVersion only in the element type of the result,
            // DmsVersion rather than DmsFile; validation and routing are the same.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetAllVersions file is null");
                throw new ArgumentException("Argument exception in FileGetAllVersions file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetAllVersions file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetAllVersions file.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetAllVersions file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetAllVersions file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // Disposal of repService happens as the return leaves the using block, after the
                // list has been obtained.
                return repService.FileGetAllVersions(file);
            }
        }

        /// <summary>
        /// Returns file checksuem
        /// </summary>
        /// <param name="file"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public string FileGetChecksum(DmsFile file, string contentType)
        {
            // contentType is not validated here; only the file and its repository name are checked
            // before forwarding, so a null content type reaches the repository unchanged.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetChecksum file is null");
                throw new ArgumentException("Argument exception in FileGetChecksum file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetChecksum file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetChecksum file.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetChecksum file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetChecksum file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // Checked counterpart of FileGetChecksumNoContentype: both route to the same
                // repository, this one also passing the content type.
                return repService.FileGetChecksum(file, contentType); 
            }
        }

        /// <summary>
        /// Downloads the specified file from DMS
        /// </summary>
        /// <param name="file"></param>
        /// <param name="localPath"></param>
        /// <param name="checkSum"></param>
        public void FileGetFile(DmsFile file,  
            string localPath,
            string checkSum) 
        { 
            // checkSum may be null here: the two-argument overload below passes null, so how a
            // missing checksum is handled is left entirely to the repository.
            if (file == null) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFile file is null"); 
                throw new ArgumentException("Argument exception in FileGetFile file is null"); 
            } 

            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFile file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileGetFile file.DmsRepositoryName is null"); 
            } 

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFile file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileGetFile file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                // Nothing is returned; the repository receives localPath as given, and this layer
                // neither checks nor creates that path.
                repService.FileGetFile(file, localPath, checkSum); 
            } 
        } 

        /// <summary>
        /// Downloads the specified file from DMS without a known checksum
        /// </summary>
        /// <param name="file"></param>
        /// <param name="localPath"></param>
        public void FileGetFile(DmsFile file, string localPath)
        {
            // Delegates to the three-argument overload so the same guards and log messages apply,
            // the only difference being a null checkSum.
            FileGetFile(file, localPath, null);
        }

        /// <summary>
        /// Downloads the specified file from DMS
        /// </summary>
        /// <param name="file"></param>
        /// <param name="localPath"></param>
        /// <param name="checkSum"></param>
        public void FileGetFileEx(DmsFile file,
            string localPath,
            string checkSum)
        {
            // Same validation as FileGetFile, but the messages name FileGetFileEx so log entries
            // show which entry point rejected the input.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileEx file is null");
                throw new ArgumentException("Argument exception in FileGetFileEx file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileEx file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetFileEx file.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileEx file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetFileEx file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // Forwards to FileGetFileEx on the repository, not to FileGetFile, so the two
                // public methods stay on separate repository paths.
                repService.FileGetFileEx(file, localPath, checkSum);
            }
        } 


        /// <summary> 
        /// Downloads the specified file from DMS 
        /// </summary> 
        /// <param name="file"></param> 
        /// <param name="contentType"></param> 
        /// <param name="localPath"></param> 
        /// <param name="checkSum"></param> 
        public void FileGetFileWithContentType(DmsFile file, 
            string contentType, 
            string localPath, 
            string checkSum) 
        { 
            // contentType, localPath and checkSum are all unvalidated pass-through values; only
            // the file and its repository name are checked.
            if (file == null) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileWithContentType file is null"); 
                throw new ArgumentException("Argument exception in FileGetFileWithContentType file is null"); 
            } 

            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileWithContentType file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileGetFileWithContentType file.DmsRepositoryName is null"); 
            } 

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetFileWithContentType file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileGetFileWithContentType file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                // Arguments are forwarded in the order contentType, localPath, checkSum, matching
                // this method's own signature.
                repService.FileGetFileWithContentType(file, contentType, localPath, checkSum);
            } 
        } 

        /// <summary>
        /// Downloads the specified file from DMS
        /// </summary>
        /// <param name="file"></param>
        /// <param name="contentType"></param>
        /// <param name="checkSum"></param>
        /// <returns></returns>
        public StreamMessageResponse FileGetStreamWithContentType(DmsFile file,
            string contentType, 
            string checkSum)
        {
            // Returns content as a StreamMessageResponse instead of writing to a local path; the
            // guards are the same as for the path-based downloads.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetStreamWithContentType file is null");
                throw new ArgumentException("Argument exception in FileGetStreamWithContentType file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetStreamWithContentType file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileGetStreamWithContentType file.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetStreamWithContentType file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileGetStreamWithContentType file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // The response leaves the method after the using block has disposed repService, so
                // the caller reads it only after this repository instance has been disposed.
                return repService.FileGetStreamWithContentType(file, contentType, checkSum);
            }
        }

        /// <summary> 
        /// Downloads the specified file from DMS 
        /// </summary> 
        /// <param name="file"></param> 
        /// <param name="contentType"></param> 
        /// <param name="checkSum"></param> 
        /// <param name="localPath"></param> 
        public void SetCacheFileGetStreamWithContentType(DmsFile file,
            string contentType,
            string checkSum,
            string localPath)
        {
            // Parameter order here is contentType, checkSum, localPath, unlike
            // FileGetFileWithContentType where localPath precedes checkSum; callers passing
            // strings positionally must follow this order.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in SetCacheFileGetStreamWithContentType file is null");
                throw new ArgumentException("Argument exception in SetCacheFileGetStreamWithContentType file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in SetCacheFileGetStreamWithContentType file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in SetCacheFileGetStreamWithContentType file.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in SetCacheFileGetStreamWithContentType file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in SetCacheFileGetStreamWithContentType file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // Forwarded in the same order it was received; nothing is returned, so the outcome
                // is visible only through the repository's side effects or an exception.
                repService.SetCacheFileGetStreamWithContentType(file, contentType, checkSum, localPath);
            }
        } 

        /// <summary> 
        /// Get document last modified time 
        /// </summary> 
        /// <param name="file"></param> 
        /// <param name="contentType"></param> 
        /// <returns></returns> 
        public DateTime FileGetModifiedTime(DmsFile file, 
            string contentType)
        { 
            // The content type narrows which content's time is asked for; it is passed through
            // without checks, like elsewhere in this file.
            if (file == null) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetModifiedTime file is null"); 
                throw new ArgumentException("Argument exception in FileGetModifiedTime file is null"); 
            } 

            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetModifiedTime file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileGetModifiedTime file.DmsRepositoryName is null"); 
            } 

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileGetModifiedTime file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileGetModifiedTime file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                // The DateTime is returned as the repository gives it; no time-zone or kind
                // conversion happens at this layer.
                return repService.FileGetModifiedTime(file, contentType);
            } 
        } 

        /// <summary>
        /// Updates the file in DMS
        /// </summary>
        /// <param name="file"></param>
        /// <param name="nextVersion"></param>
        public void FileCheckIn(DmsFile file, 
            NextVersion nextVersion) 
        { 
            // Check-in takes no local path or content type, only the file and a NextVersion value
            // that is passed through untouched.
            if (file == null) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckIn file is null"); 
                throw new ArgumentException("Argument exception in FileCheckIn file is null"); 
            } 

            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckIn file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileCheckIn file.DmsRepositoryName is null"); 
            } 

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckIn file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileCheckIn file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                // nextVersion is forwarded as given; any rule about which version number follows
                // is applied by the repository, not here.
                repService.FileCheckIn(file, nextVersion);
            } 
        } 

        /// <summary> 
        /// Updates the file in DMS using file path 
        /// </summary> 
        /// <param name="file"></param> 
        /// <param name="localPath"></param> 
        /// <param name="contentType"></param>
        /// <param name="nextVersion"></param>
        public void FileCheckInWithPath(DmsFile file, 
            string localPath, 
            string contentType,
            NextVersion nextVersion) 
        { 
            // Path-based variant of FileCheckIn: localPath, contentType and nextVersion are
            // forwarded unchecked after the usual three guards.
            if (file == null) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckInWithPath file is null"); 
                throw new ArgumentException("Argument exception in FileCheckInWithPath file is null"); 
            } 

            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckInWithPath file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileCheckInWithPath file.DmsRepositoryName is null"); 
            } 

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckInWithPath file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileCheckInWithPath file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                // Argument order matches this method's signature, so the repository receives
                // localPath before contentType before nextVersion.
                repService.FileCheckInWithPath(file, localPath, contentType, nextVersion);
            } 
        } 

        /// <summary>
        /// Updates the file Rendition in DMS using file path
        /// </summary>
        /// <param name="file"></param>
        /// <param name="localPath"></param>
        /// <param name="contentType"></param>
        public void FileAddRendition(DmsFile file,
            string localPath,
            string contentType)
        {
            // Adds content under an existing file; like the check-in methods it validates only the
            // file and routes by its repository name.
            if (file == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileAddRendition file is null");
                throw new ArgumentException("Argument exception in FileAddRendition file is null");
            }

            if (string.IsNullOrEmpty(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileAddRendition file.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in FileAddRendition file.DmsRepositoryName is null");
            }

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileAddRendition file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
                throw new ArgumentException("Argument exception in FileAddRendition file.DmsRepositoryName is unknown: " + file.DmsRepositoryName);
            }

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            {
                // There is no version argument here, unlike the check-in methods; localPath and
                // contentType are forwarded as received.
                repService.FileAddRendition(file, localPath, contentType);
            }
        } 

        /// <summary>
        /// Same guard-then-forward shape as the methods above: ArgumentException for a null file or
        /// an empty or unknown repository name, then one call on a per-call repository.
        /// </summary>
        public void FileCheckOut(DmsFile file) 
        { 
            if (file == null) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckOut file is null"); 
                throw new ArgumentException("Argument exception in FileCheckOut file is null"); 
            } 

            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckOut file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileCheckOut file.DmsRepositoryName is null"); 
            } 

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileCheckOut file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileCheckOut file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                // Only the DmsFile is forwarded; the checkout state lives in the repository, not
                // in this class.
                repService.FileCheckOut(file); 
            } 
        } 

        /// <summary>
        /// Counterpart of FileCheckOut with identical validation; both must be routed through the
        /// same repository name for the undo to reach the same store.
        /// </summary>
        public void FileUndoCheckOut(DmsFile file) 
        { 
            if (file == null) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileUndoCheckOut file is null"); 
                throw new ArgumentException("Argument exception in FileUndoCheckOut file is null"); 
            } 

            if (string.IsNullOrEmpty(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileUndoCheckOut file.DmsRepositoryName is null"); 
                throw new ArgumentException("Argument exception in FileUndoCheckOut file.DmsRepositoryName is null"); 
            } 

            if (!EndPointToDriver.ContainsKey(file.DmsRepositoryName)) 
            { 
                if (Log.IsErrorEnabled) Log.Error("Argument exception in FileUndoCheckOut file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
                throw new ArgumentException("Argument exception in FileUndoCheckOut file.DmsRepositoryName is unknown: " + file.DmsRepositoryName); 
            } 

            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName)) 
            { 
                // Disposal after the call means nothing opened for the checkout is kept across
                // calls; each call opens its own repository.
                repService.FileUndoCheckOut(file); 
            } 
        } 

        /// <summary>
        /// Works across two locations, so instead of the inline guards it calls ValidateError for
        /// both the source file and the target folder, passing the method name as a label.
        /// </summary>
        public DmsFile FileCopyTo(DmsFile sourceFile, 
            DmsFolder targetLocation, 
            string objectName, string docType, string initialVersion) 
        { 
            // Validation of both objects runs before either DmsRepositoryName is read for the
            // driver lookup below.
            ValidateError(sourceFile, "FileCopyTo"); 
            ValidateError(targetLocation, "FileCopyTo"); 

            // Each repository name is translated to its driver string; two different repository
            // names are allowed as long as both map to the same driver.
            string sourceDriver = EndPointToDriver[sourceFile.DmsRepositoryName]; 
            string targetDriver = EndPointToDriver[targetLocation.DmsRepositoryName];

            // Example: a source name mapped to driver "X" and a target name mapped to "Y" produce
            // "Source file and target location must be same DMS driver. Source:X, Target:Y".
            if (sourceDriver != targetDriver) 
            { 
                string message =
                    "Source file and target location must be same DMS driver. " +
                    "Source:" + sourceDriver + ", Target:" + targetDriver; 
                if (Log.IsErrorEnabled) Log.Error(message); 
                // A plain Exception is thrown here, not ArgumentException, so callers that catch
                // only ArgumentException will not catch a driver mismatch.
                throw new Exception(message); 
            } 

            // The copy runs on the source file's repository, which also receives the target
            // folder; no repository is opened from the target's name.
            using (IDmsRepository repService = EndPointToRepository(sourceFile.DmsRepositoryName)) 
            { 
                // objectName, docType and initialVersion are forwarded unchecked, and the new
                // DmsFile the repository returns is handed back as is.
                return repService.FileCopyTo(sourceFile, 
                    targetLocation, objectName, docType, initialVersion);
            } 
        } 

        /// <summary>
        /// Same flow as FileCopyTo without a docType: validate both ends, compare drivers, then
        /// forward on the source repository.
        /// </summary>
        public DmsFile FileMoveTo(DmsFile sourceFile, DmsFolder targetLocation, 
            string objectName, string initialVersion) 
        { 
            ValidateError(sourceFile, "FileMoveTo"); 
            ValidateError(targetLocation, "FileMoveTo"); 

            // Driver strings are compared with the string inequality operator, so the match is
            // ordinal and case-sensitive.
            string sourceDriver = EndPointToDriver[sourceFile.DmsRepositoryName]; 
            string targetDriver = EndPointToDriver[targetLocation.DmsRepositoryName]; 

            if (sourceDriver != targetDriver) 
            { 
                string message =
                    "Source file and target location must be same DMS driver. " +
                    "Source:" + sourceDriver + ", Target:" + targetDriver; 
                if (Log.IsErrorEnabled) Log.Error(message); 
                // As in FileCopyTo, a mismatch raises a plain Exception after the message is
                // logged.
                throw new Exception(message); 
            } 

            // Opened from the source file's repository name, so the target folder is reached only
            // through that source repository.
            using (IDmsRepository repService = EndPointToRepository(sourceFile.DmsRepositoryName)) 
            { 
                return repService.FileMoveTo(sourceFile, 
                    targetLocation, objectName, initialVersion);
            } 
        }

        /// <summary>
        /// Only one location is involved, so there is no driver comparison; desPath is passed to
        /// the repository without any check here.
        /// </summary>
        public void FileRename(DmsFile file, string desPath)
        {
            // ValidateError receives the label "FileRename" before file.DmsRepositoryName is read
            // on the next line.
            ValidateError(file, "FileRename");

            // The repository is opened from the file's own name and disposed after the rename
            // call, matching every other method in this file.
            using (IDmsRepository repService = EndPointToRepository(file.DmsRepositoryName))
            { 
                repService.FileRename(file, desPath); 
            } 
        } 
    } 
} 
