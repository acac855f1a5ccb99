/*
 * Routes volume operations, configuration lookups and raw queries to the DMS repository named by
 * the caller, as one part of the broker class DmsMetaRepository. Most methods take the repository
 * name from volume.DmsRepositoryName and check it against the EndPointToDriver map. They then get
 * a disposable repository from EndPointToRepository, forward the call with the arguments
 * unchanged, and dispose the repository when the call ends. Bad input is logged through Log at
 * error level and rejected with ArgumentException before any repository is obtained. The Execute
 * and configuration methods take an endpoint name directly instead of a volume. The methods here
 * share only EndPointToDriver, EndPointToRepository and Log.
 */
#region NameSpaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Logging.Interface;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;

#endregion

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    /// <summary>
    /// Meta policy to broker an operation to the correct repository.
    /// </summary>
    public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
    {
        #region VolumeCreateFolder

        /// <summary>
        /// This method create a DMS Folder object and configure it using overload values.
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="fullName">A given folder name</param>
        /// <param name="nativeType">The object type</param>
        /// <returns>A new DmsFolder object</returns>
        public DmsFolder VolumeCreateFolder(DmsVolume volume, string fullName, string nativeType)
        {
            // Checks run in a fixed order: null volume, then empty repository name, then unknown
            // name. The null test must come first because the next two checks read
            // volume.DmsRepositoryName, which would otherwise raise NullReferenceException instead
            // of the logged ArgumentException. Each failure is logged before the throw, so the
            // reason is recorded even if a caller catches the exception.
            if (volume == null)
            {
                // The IsErrorEnabled guard skips the Log.Error call when error logging is off. The
                // exception below is thrown either way, with the same text as the log entry.
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeCreateFolder volume is null");
                throw new ArgumentException("Argument exception in VolumeCreateFolder volume is null");
            }
            // IsNullOrEmpty rejects both a null and an empty name, so neither ever reaches the
            // EndPointToDriver lookup below.
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeCreateFolder volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeCreateFolder volume.DmsRepositoryName is null");
            }
            // EndPointToDriver acts as the registry of known repository names. For example, a
            // volume whose DmsRepositoryName is "Archive" with no entry in the map is logged and
            // rejected with "...is unknown: Archive", and no repository is obtained.
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeCreateFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeCreateFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The using block disposes the repository after VolumeCreateFolder has produced its
            // result, or as the exception passes out, so the repository is released on both
            // success and failure. The cast to IDmsRepositoryCore is needed because this call is
            // reached through that interface; a repository that does not implement it raises
            // InvalidCastException.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return ((IDmsRepositoryCore)dmsRepository).VolumeCreateFolder(volume, fullName, nativeType);
            }
        }

        #endregion VolumeCreateFolder

        #region VolumeCreateFolderCascade

        /// <summary>
        /// This method create a DMS Folder object and configure it using overload values.
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="fullPath">A given folder name</param>
        /// <param name="cascade">A cascade object</param>
        /// <param name="nativeType">The object type</param>
        /// <returns>A new DmsFolder object</returns>
        public DmsFolder VolumeCreateFolderCascade(DmsVolume volume, string fullPath, bool cascade, string nativeType)
        {
            // Same validation sequence as VolumeCreateFolder. Only the method name inside the
            // messages differs, which lets log entries show which entry point failed. fullPath,
            // cascade and nativeType are not inspected here.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeCreateFolderCascade volume is null");
                throw new ArgumentException("Argument exception in VolumeCreateFolderCascade volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeCreateFolderCascade volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeCreateFolderCascade volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeCreateFolderCascade volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeCreateFolderCascade volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The cascade flag and path are handed to the repository chosen by
            // volume.DmsRepositoryName exactly as received. Like VolumeCreateFolder, this call
            // needs the IDmsRepositoryCore cast, and the using block releases the repository once
            // the folder object has been returned.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return ((IDmsRepositoryCore)dmsRepository).VolumeCreateFolderCascade(volume, fullPath, cascade, nativeType);
            }
        }

        #endregion VolumeCreateFolderCascade

        #region VolumeGetLoginTicket

        /// <summary>
        /// This method is used for creating a login ticket.
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <returns>A Ticket</returns>
        public string VolumeGetLoginTicket(DmsVolume volume)
        {
            // The volume is the only input, so it is the only thing validated: null volume first,
            // then an empty repository name, then a name absent from EndPointToDriver. Any failure
            // throws ArgumentException before a repository is created.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetLoginTicket volume is null");
                throw new ArgumentException("Argument exception in VolumeGetLoginTicket volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetLoginTicket volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetLoginTicket volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetLoginTicket volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetLoginTicket volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // Unlike the folder-creation methods, this call goes through IDmsRepository directly
            // with no cast. The ticket string is returned to the caller untouched and is not
            // written to the log here.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetLoginTicket(volume);
            }
        }

        #endregion VolumeGetLoginTicket

        #region VolumeGetRelation

        /// <summary>
        /// This method return Relationship
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <returns>Relationship</returns>
        public string VolumeGetRelation(DmsVolume volume)
        {
            // Validation mirrors the other volume methods. The volume must be non-null and name a
            // repository registered in EndPointToDriver before anything is forwarded.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetRelation volume is null");
                throw new ArgumentException("Argument exception in VolumeGetRelation volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetRelation volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetRelation volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetRelation volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetRelation volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The relation string comes entirely from the selected repository. This layer adds
            // nothing to it and only releases the repository after the value is in hand.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetRelation(volume);
            }
        }

        #endregion VolumeGetRelation

        #region VolumeGetDmsFolder

        /// <summary>
        /// This method return a DmsFolder domain object for a given volume object and path
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="path">A given path</param>
        /// <returns>A DmsFolder</returns>
        public DmsFolder VolumeGetDmsFolder(DmsVolume volume, string path)
        {
            // Only the volume is checked. A null or empty path is not rejected here and reaches
            // the repository as given, so any handling of such a path happens there.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFolder volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsFolder volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFolder volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsFolder volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDmsFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The DmsFolder returned is whatever the repository yields for the path, passed
            // through without wrapping. The repository is disposed once the result has been
            // obtained.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetDmsFolder(volume, path);
            }
        }

        #endregion VolumeGetDmsFolder

        #region VolumeGetDmsFolders

        /// <summary>
        /// This method return DmsFolders from a given volume and path
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="path">A given path</param>
        /// <returns>IList of DmsFolders</returns>
        public IList<DmsFolder> VolumeGetDmsFolders(DmsVolume volume, string path)
        {
            // The three volume checks are repeated verbatim with this method's name in the
            // messages. The path is forwarded without inspection, as in VolumeGetDmsFolder.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFolders volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsFolders volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFolders volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsFolders volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFolders volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDmsFolders volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The list reference from the repository is returned as is, with no copy, filtering or
            // null replacement. An empty or null result therefore reaches the caller unchanged.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetDmsFolders(volume, path);
            }
        }

        #endregion VolumeGetDmsFolders

        #region VolumeDeleteWithCascade

        /// <summary>
        /// This method delete "content" from a given folder path and give option to delete with cascade or not.
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="dmsFolder">A DmsFolder object</param>
        /// <param name="cascade">A cascade object</param>
        public void VolumeDeleteWithCascade(DmsVolume volume, DmsFolder dmsFolder, bool cascade)
        {
            // Neither dmsFolder nor cascade is validated here. Only the volume and its repository
            // name decide whether the call proceeds, and they fail with ArgumentException in the
            // usual order.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDeleteWithCascade volume is null");
                throw new ArgumentException("Argument exception in VolumeDeleteWithCascade volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDeleteWithCascade volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeDeleteWithCascade volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDeleteWithCascade volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeDeleteWithCascade volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The method returns nothing, so success is signalled only by the absence of an
            // exception. An exception raised by the repository's delete passes out of the using
            // block after the repository has been disposed.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                dmsRepository.VolumeDeleteWithCascade(volume, dmsFolder, cascade);
            }
        }

        #endregion VolumeDeleteWithCascade

        #region VolumeDelete
        
        /// <summary>
        /// Volumes the delete.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <param name="dmsFile">The DMS file.</param>
        public void VolumeDelete(DmsVolume volume, DmsFile dmsFile)
        {
            // Same guard order as the other volume methods. dmsFile is not checked for null here,
            // so that case is left to the repository's VolumeDelete.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDelete volume is null");
                throw new ArgumentException("Argument exception in VolumeDelete volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDelete volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeDelete volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDelete volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeDelete volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The delete is forwarded with the volume and file unchanged. Disposal of the
            // repository follows whether the delete succeeds or throws.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                dmsRepository.VolumeDelete(volume, dmsFile);
            }
        }
        
        #endregion VolumeDelete

        #region VolumeDeleteWithAllVersion

        /// <summary>
        /// Volumes the delete with all version.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <param name="dmsFile">The DMS file.</param>
        /// <param name="allVersion">if set to <c>true</c> [all version].</param>
        public void VolumeDeleteWithAllVersion(DmsVolume volume, DmsFile dmsFile, bool allVersion)
        {
            // The allVersion flag is passed through without being read here. Validation covers
            // only the volume, its repository name and the name's presence in EndPointToDriver.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDeleteWithAllVersion volume is null");
                throw new ArgumentException("Argument exception in VolumeDeleteWithAllVersion volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDeleteWithAllVersion volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeDeleteWithAllVersion volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDeleteWithAllVersion volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeDeleteWithAllVersion volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The repository receives allVersion as given and decides which versions of dmsFile
            // are removed. This layer disposes the repository after the call.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                dmsRepository.VolumeDeleteWithAllVersion(volume, dmsFile, allVersion);
            }
        }

        #endregion VolumeDeleteWithAllVersion

        #region VolumeGetDmsObject

        /// <summary>
        /// This method returns a Native Object from a given volume and Object Id
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="objectID">A given Object Id</param>
        /// <returns>A DmsObject</returns>
        public DmsObject VolumeGetDmsObject(DmsVolume volume, string objectID)
        {
            // The volume is validated in the usual three steps. objectID is not checked, so a null
            // or empty id reaches the repository unchanged.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObject volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsObject volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObject volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsObject volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObject volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDmsObject volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The DmsObject is returned from within the using block. Its value is fixed before
            // Dispose runs, so the caller receives the repository's result even though the
            // repository is released.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetDmsObject(volume, objectID);
            }
        }

        #endregion VolumeGetDmsObject

        #region VolumeGetDmsObjectFromID

        /// <summary>
        /// This method returns a Native Object from a given volume and Object Id
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="objectID">A given Object Id</param>
        /// <returns>A DmsObject</returns>
        public DmsObject VolumeGetDmsObjectFromID(DmsVolume volume, string objectID)
        {
            // Same checks and parameters as VolumeGetDmsObject. What separates the two methods is
            // which repository method the id is forwarded to, not any difference in validation.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromID volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromID volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // Forwards to the repository's VolumeGetDmsObjectFromID rather than
            // VolumeGetDmsObject. The choice of entry point therefore decides which repository
            // lookup serves the objectID.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetDmsObjectFromID(volume, objectID);
            }
        }

        #endregion VolumeGetDmsObjectFromID

        #region VolumeGetDmsObjectFromLabel

        /// <summary>
        /// This method returns a Native Object from a given volume, initial Id and version label
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="initialID">Initial Id of an Object</param>
        /// <param name="versionLabel">Version Label</param>
        /// <returns>A DmsObject</returns>
        public DmsObject VolumeGetDmsObjectFromLabel(DmsVolume volume, string initialID, string versionLabel)
        {
            // initialID and versionLabel are not validated here. Only the volume and its
            // repository name gate the call, with the usual logged ArgumentException on failure.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromLabel volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromLabel volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromLabel volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromLabel volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromLabel volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromLabel volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // Both the initial id and the version label are passed to the repository together. The
            // object it returns goes back to the caller after the repository has been disposed.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetDmsObjectFromLabel(volume, initialID, versionLabel);
            }
        }

        #endregion VolumeGetDmsObjectFromLabel

        #region VolumeGetDmsFileFromPath

        /// <summary>
        /// This method return a DmsFile object from a given volume, path and content type
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <param name="path">A given path</param>
        /// <param name="contentType">A given Content Type</param>
        /// <returns>A DmsFile</returns>
        public DmsFile VolumeGetDmsFileFromPath(DmsVolume volume, string path, string contentType)
        {
            // The volume checks run before anything else. path and contentType are forwarded
            // without inspection, so empty values are left for the repository to deal with.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFileFromPath volume is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsFileFromPath volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFileFromPath volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeGetDmsFileFromPath volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsFileFromPath volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeGetDmsFileFromPath volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // The three inputs reach the repository in the order volume, path, contentType. The
            // DmsFile it returns is handed back unchanged.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeGetDmsFileFromPath(volume, path, contentType);
            }
        }

        #endregion VolumeGetDmsFileFromPath

        /// <summary>
        /// This method returns search criteria attributes for a given volume 
        /// </summary>
        /// <param name="volume">A given volume object</param>
        /// <returns>A list of search criteria attributes</returns>
        public IList<AttributeType> VolumeGetSearchCriteria(DmsVolume volume)
        {
            // This method rejects only a null volume. volume.DmsRepositoryName goes straight to
            // EndPointToRepository without the emptiness and EndPointToDriver checks used above,
            // so an empty or unregistered name is handled by EndPointToRepository itself.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetSearchCriteria volume is null");
                throw new ArgumentException("Argument exception in VolumeGetSearchCriteria volume is null");
            }

            // The search-criteria call lives on IDmsRepositoryCore, so the repository is cast
            // before the call. If the repository does not implement that interface, the cast
            // raises InvalidCastException inside the using block, and the repository is still
            // disposed.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return ((IDmsRepositoryCore)dmsRepository).VolumeGetSearchCriteria(volume);
            }
        }

        /// <summary>
        /// This method returns content type configuration entries
        /// </summary>
        /// <param name="endpoint">A given Endpoint</param>
        /// <returns>A list of Content Types </returns>
        public IList<string> GetContentTypesConfigs(string endpoint)
        {
            // The endpoint string is used as given, with no null, empty or registry checks in this
            // method. The repository is cast to IDmsRepositoryGetters, because that is where
            // GetContentTypesConfigs is reached, and the list it returns is passed back unchanged.
            using (IDmsRepository dmsRepository = EndPointToRepository(endpoint))
            {
                return ((IDmsRepositoryGetters)dmsRepository).GetContentTypesConfigs();
            }
        }

        /// <summary>
        /// This method gets a value for a configuarion entries with given endpoint and key.
        /// </summary>
        /// <param name="endpoint">A given endpoint</param>
        /// <param name="key">A given configuration entry Key</param>
        /// <returns>A configuration entry value</returns>
        public string GetConfigValue(string endpoint, string key)
        {
            // The repository is chosen by endpoint, and key is forwarded without validation. The
            // value returned is whatever the repository's GetConfigValue yields for that key,
            // including any null it may give for a missing entry.
            using (IDmsRepository dmsRepository = EndPointToRepository(endpoint))
            {
                return dmsRepository.GetConfigValue(key);
            }
        }

        /// <summary>
        /// This method execute a query
        /// </summary>
        /// <param name="endPointName">A given Endpoint</param>
        /// <param name="volume">A given volume object</param>
        /// <param name="queryString">A given query</param>
        /// <returns>A DataTable object</returns>
        public DataTable ExecuteQuery(string endPointName, DmsVolume volume, string queryString)
        {
            // Here the repository is selected by endPointName, not by the volume. The checks
            // therefore run on the endpoint name and the query: empty name, then empty query, then
            // an unknown name. The volume itself is never examined and may be null as far as this
            // method is concerned.
            if (string.IsNullOrEmpty(endPointName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteQuery endPointName is null or empty");
                throw new ArgumentException("Argument exception in ExecuteQuery endPointName is null or empty");
            }
            if (string.IsNullOrEmpty(queryString))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteQuery queryString is null or empty");
                throw new ArgumentException("Argument exception in ExecuteQuery queryString is null or empty");
            }
            // The registry check comes after both emptiness checks, so an empty query is rejected
            // even when the endpoint is unknown. For example, ("Archive", volume, "") fails on the
            // query check before Archive is looked up.
            if (!EndPointToDriver.ContainsKey(endPointName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteQuery endPointName is unknown: " + endPointName);
                throw new ArgumentException("Argument exception in ExecuteQuery endPointName is unknown: " + endPointName);
            }

            // The query goes through IDmsExecute, so the repository is cast before the call, and
            // the volume travels along unchanged. The DataTable is returned to the caller after
            // the repository has been disposed.
            using (IDmsRepository dmsRepository = EndPointToRepository(endPointName))
            {
                return ((IDmsExecute)dmsRepository).ExecuteQuery(volume, queryString);
            }
        }

        /// <summary>
        /// This method execute an scalar query
        /// </summary>
        /// <param name="endPointName">A given Endpoint</param>
        /// <param name="queryString">A given query</param>
        /// <returns>The scalar result of the query</returns>
        public object ExecuteScalar(string endPointName, string queryString)
        {
            // Validation matches ExecuteQuery except that no volume is involved. Only the endpoint
            // name and the query string are required, and an empty endpoint name is reported
            // before an empty query.
            if (string.IsNullOrEmpty(endPointName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteScalar endPointName is null or empty");
                throw new ArgumentException("Argument exception in ExecuteScalar endPointName is null or empty");
            }
            if (string.IsNullOrEmpty(queryString))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteScalar queryString is null or empty");
                throw new ArgumentException("Argument exception in ExecuteScalar queryString is null or empty");
            }
            if (!EndPointToDriver.ContainsKey(endPointName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteScalar endPointName is unknown: " + endPointName);
                throw new ArgumentException("Argument exception in ExecuteScalar endPointName is unknown: " + endPointName);
            }

            // ExecuteScalar is called on IDmsRepository without any cast. The single value comes
            // back as object, and any conversion to a concrete type is left to the caller.
            using(IDmsRepository dmsRepository = EndPointToRepository(endPointName))
            {
                return dmsRepository.ExecuteScalar(queryString);
            }
        }

        /// <summary>
        /// This method execute noon scalar query
        /// </summary>
        /// <param name="endPointName">A given Endpoint</param>
        /// <param name="queryString">A given query</param>
        public int ExecuteNonQuery(string endPointName, string queryString)
        {
            // Same three checks as ExecuteScalar, in the same order: empty endpoint name, empty
            // query, unregistered endpoint name.
            if (string.IsNullOrEmpty(endPointName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteNonQuery endPointName is null or empty");
                throw new ArgumentException("Argument exception in ExecuteNonQuery endPointName is null or empty");
            }
            if (string.IsNullOrEmpty(queryString))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteNonQuery queryString is null or empty");
                throw new ArgumentException("Argument exception in ExecuteNonQuery queryString is null or empty");
            }
            if (!EndPointToDriver.ContainsKey(endPointName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in ExecuteNonQuery endPointName is unknown: " + endPointName);
                throw new ArgumentException("Argument exception in ExecuteNonQuery endPointName is unknown: " + endPointName);
            }

            // The int from the repository's ExecuteNonQuery is returned without interpretation.
            // Its meaning depends entirely on what that repository reports for the executed
            // statement.
            using (IDmsRepository dmsRepository = EndPointToRepository(endPointName))
            {
                return dmsRepository.ExecuteNonQuery(queryString);
            }
        }

        #region VolumeSearchByKeyValue

        /// <summary>
        /// This method performs searching with given option and return DmsVersion as search result.
        /// </summary>
        /// <param name="volume">A given volume.</param>
        /// <param name="searchKey">A given search key</param>
        /// <param name="searchValue">A given search value</param>
        /// <param name="searchFolder">A given search folder</param>
        /// <returns>A result of dms version with givern search option.</returns>
        public IList<DmsVersion> VolumeSearchByKeyValue(DmsVolume volume, object searchKey, object searchValue, DmsFolder searchFolder)
        {
            // searchKey and searchValue are typed as object and, like searchFolder, are not
            // checked here. Only the volume and its repository name are validated, in the same
            // order as the other volume methods.
            if (volume == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeSearchByKeyValue volume is null");
                throw new ArgumentException("Argument exception in VolumeSearchByKeyValue volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeSearchByKeyValue volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeSearchByKeyValue volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeSearchByKeyValue volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeSearchByKeyValue volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }

            // All four arguments reach the repository unchanged. The list of DmsVersion results is
            // returned as the repository built it, after the using block has released the
            // repository.
            using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return dmsRepository.VolumeSearchByKeyValue(volume, searchKey, searchValue, searchFolder);
            }
        }

        #endregion VolumeSearchByKeyValue    
    }
}
