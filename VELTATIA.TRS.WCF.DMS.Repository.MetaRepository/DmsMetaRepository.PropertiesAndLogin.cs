/*
 * Answers per-endpoint capability and path questions, resolves names across endpoints, and
 * forwards volume login, version and volume-list calls to the repository that EndPointToRepository
 * returns for an endpoint name. Every member opens that repository in a using block, reads a
 * property or makes one call on it, and disposes it before returning. Methods without an endpoint
 * argument walk EndpointNames in order and stop at the first repository that succeeds. Volume and
 * list methods take the endpoint from DmsRepositoryName on the volume or on the first list
 * element, checking it against EndPointToDriver or ValidateError before any repository is opened.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository
    {
        /// <summary>
        /// The property is read inside the using block, so its value is taken before rep is
        /// disposed; no endpoint check is done here, so an unknown or empty endpoint goes straight
        /// to EndPointToRepository.
        /// </summary>
        public bool CanIgnoreCheckNameOccupied(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CanIgnoreCheckNameOccupied;
            }
        }
 
        /// <summary>
        /// Same single-property pattern as CanIgnoreCheckNameOccupied; each capability query opens
        /// and disposes its own repository.
        /// </summary>
        public bool CanSupportVersion(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CanSupportVersion;
            }
        }

        /// <summary>
        /// The list object the repository exposes is returned as is after rep is disposed; no copy
        /// is made here.
        /// </summary>
        public IList<DmsCredential> DmsCredentials(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.DmsCredentials;
            }
        }

        /// <summary>
        /// Returns the repository's crypto provider data reference unchanged, read before disposal
        /// like the other getters.
        /// </summary>
        public ICryptoProviderData CryptoProviderData(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CryptoProviderData;
            }
        }

        public bool VersioningControllable(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.VersioningControllable;
            }
        }

        /// <summary>
        /// Returns the endpoint's file-name duplication rule as a FileNameDuplicationCheck value
        /// rather than a flag.
        /// </summary>
        public FileNameDuplicationCheck FileNameDuplicationChecks(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.FileNameDuplicationChecks;
            }
        }

        public FolderNameDuplicationCheck FolderNameDuplicationChecks(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.FolderNameDuplicationChecks;
            }
        }

        /// <summary>
        /// Like the other flag getters, any exception from resolving the endpoint propagates to the
        /// caller.
        /// </summary>
        public bool WindowsAuthEnabled(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.WindowsAuthEnabled;
            }
        }

        public bool IsCaseSensitive(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.IsCaseSensitive;
            }
        }

        /// <summary>
        /// Unlike the other getters, this one never throws: a null, empty or unregistered endpoint
        /// returns false before any repository is opened, and an exception while opening the
        /// repository or checking the path is logged and also gives false. A false result therefore
        /// covers an invalid path and an unusable endpoint alike; for example, endpoint "" returns
        /// false without touching fullPath.
        /// </summary>
        public bool IsValidPath(string endpoint, string fullPath)
        {
            // Registration is checked against the keys of EndPointToDriver, the same map the
            // volume methods use.
            if (string.IsNullOrEmpty(endpoint) || !EndPointToDriver.Keys.Contains(endpoint))
                return false;
            try
            {
                using (var rep = EndPointToRepository(endpoint))
                {
                    return rep.IsValidPath(fullPath);
                }
            }
            catch (Exception e) { Log.Error("IsValidPath", e); }
            return false;
        }

        public bool IsRequiredLoginLocation(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.IsRequiredLoginLocation;
            }
        }

        public bool CanSupportCustomColumn(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CanSupportCustomColumn;
            }
        }

        public bool CanSupportPageCount(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CanSupportPageCount;
            }
        }

        public bool SlashNotAllowedInSingleFolderName(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.SlashNotAllowedInSingleFolderName;
            }
        }
        
        /// <summary>
        /// Returns the endpoint's limit as an int without any adjustment; no range is enforced
        /// here.
        /// </summary>
        public int MaxPathLength(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.MaxPathLength;
            }
        }

        public int MaxFileNameLength(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.MaxFileNameLength;
                 
            }
        }

        public bool CanSupportExecute(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CanSupportExecute;
            }
        }

        public bool CanSupportViewVolumeProperties(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CanSupportViewVolumeProperties;
            }
        }

        public bool CanSupportCache(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CanSupportCache;
            }
        }

        public bool IsVDMSupported(string endpoint)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.IsVDMSupported;
            }
        }

        /// <summary>
        /// The split for one known endpoint runs inside a DMSTimer scope labelled with the endpoint
        /// name; exceptions from the repository propagate instead of being logged and swallowed.
        /// </summary>
        public bool SplitFullName(string endpoint, string fullName, out string driver, out string volume, out string path)
        {
            using (LogTimerFactory.DMSTimer(Log, "SplitFullName | '" + endpoint + "'"))
            {
                using (var rep = EndPointToRepository(endpoint))
                {
                    return rep.SplitFullName(fullName, out driver, out volume, out path);
                }
            }
        }

        /// <summary>
        /// Tries each name in EndpointNames in turn and returns true at the first repository that
        /// can split fullName. Because out arguments are passed by reference, a false result leaves
        /// driver, volume and path as the last attempt assigned them; they stay empty only when
        /// EndpointNames has no entries. Example: endpoints A and B, A returns false and B returns
        /// true, so B's three parts come back with true.
        /// </summary>
        public bool SplitFullName(string fullName, out string driver, out string volume, out string path)
        {
            var returnVlaue = false;
            // The out parameters must be set before the loop so they are assigned even when
            // EndpointNames is empty.
            driver = string.Empty;
            volume = string.Empty;
            path = string.Empty;

            foreach (var endpoint in EndpointNames)
            {
                try
                {
                    // Each attempt gets its own timer scope, so one lookup can log one timing per
                    // endpoint tried.
                    using (LogTimerFactory.DMSTimer(Log, "SplitFullName | '" + endpoint + "'"))
                    {
                        using (var rep = EndPointToRepository(endpoint))
                        {
                            if (rep.SplitFullName(fullName, out driver, out volume, out path))
                            {
                                returnVlaue = true;
                                // Stopping at the first match means the order of EndpointNames
                                // decides which endpoint wins when several accept the same full
                                // name.
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing endpoint is logged with only ex.Message and the loop moves on to
                    // the next one, so a single bad endpoint does not stop the search.
                    Log.Error("SplitFullName: Path:" + fullName + " with Endpoint - " + endpoint + " threw exception " + ex.Message + " ");
                }
            }
            return returnVlaue;
        }

        /// <summary>
        /// Delegates to one endpoint with no timer and no try/catch, so repository exceptions reach
        /// the caller.
        /// </summary>
        public bool CombineFullName(string endpoint, string driver, string volume, string path, out string fullName)
        {
            using (var rep = EndPointToRepository(endpoint))
            {
                return rep.CombineFullName(driver, volume, path, out fullName);
            }
        }

        /// <summary>
        /// Mirrors the endpoint-free SplitFullName: first repository that builds a name wins,
        /// exceptions are logged per endpoint, and after a false result fullName holds whatever the
        /// last attempt wrote.
        /// </summary>
        public bool CombineFullName(string driver, string volume, string path, out string fullName)
        {
            var returnVlaue = false;
            // Assigned before the loop so the out parameter is set even when no endpoint is tried.
            fullName = string.Empty;

            foreach (var endpoint in EndpointNames)
            {
                try
                {
                    using (var rep = EndPointToRepository(endpoint))
                    {
                        if (rep.CombineFullName(driver, volume, path, out fullName))
                        {
                            returnVlaue = true;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log names the endpoint, volume and path that failed; the driver argument
                    // is not included.
                    Log.Error("Combine full path failed: Endpoint:" + endpoint +", Volume:"+ volume + ",Path:"+ 
                        path + " \n " + ex.Message);
                }
            }
            return returnVlaue;
        }

        /// <summary>
        /// Asks each endpoint in EndpointNames order for the folder and returns the first non-null
        /// result, or null when none finds it or there are no endpoints. There is no try/catch, so
        /// an exception from any endpoint ends the search and propagates, unlike the Split and
        /// Combine loops.
        /// </summary>
        public DmsFolder SelectSingleFolder(string fullName, string loginUserName)
        {
            DmsFolder returnValue = null;
            foreach (var endpoint in EndpointNames)
            {
                using (var rep = EndPointToRepository(endpoint))
                {
                    returnValue = rep.SelectSingleFolder(fullName, loginUserName);
                    if (returnValue != null)
                    {
                        break;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The whole list is routed by the first element's DmsRepositoryName; the other elements'
        /// names are not checked, so every object is sent to that one repository. A null or empty
        /// list throws ArgumentException, with a message that says null in both cases.
        /// </summary>
        public IList<DmsObjectInfo> ReadDataObjectInfos(IList<DmsDataObject> dataObjects)
        {
            // The emptiness test comes before any First() call, so an empty list gets this
            // ArgumentException instead of the exception First() throws on an empty sequence.
            if (dataObjects == null || !dataObjects.Any())
            {
                // IsErrorEnabled only guards the log write; the ArgumentException is thrown either
                // way.
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in ReadDataObjectInfos dataObjects is null");
                throw new ArgumentException("Argument exception in ReadDataObjectInfos dataObjects is null");
            }
            if (string.IsNullOrEmpty(dataObjects.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in ReadDataObjectInfos dataObjects.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in ReadDataObjectInfos dataObjects.First().DmsRepositoryName is null");
            }
            // A name that is present but not registered in EndPointToDriver is rejected before
            // EndPointToRepository is called.
            if (!EndPointToDriver.ContainsKey(dataObjects.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in ReadDataObjectInfos dataObjects.First().DmsRepositoryName is unknown: " + dataObjects.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in ReadDataObjectInfos dataObjects.First().DmsRepositoryName is unknown: " + dataObjects.First().DmsRepositoryName);
            }
            using (var repository = EndPointToRepository(dataObjects.First().DmsRepositoryName))
            {
                return repository.ReadDataObjectInfos(dataObjects);
            }

        }

        /// <summary>
        /// ValidateError receives the volume and this method's name before volume.DmsRepositoryName
        /// is used, so volume must get past that check first; objectId defaults to null and is
        /// passed through unchanged, and the int result comes straight from the repository.
        /// </summary>
        public int VolumeTryLogin(DmsCredential credential, DmsVolume volume, string objectId = null)
        {
            ValidateError(volume, "VolumeTryLogin");

            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeTryLogin(credential, volume, objectId);
            }
        }

        /// <summary>
        /// Returns the list of versions the repository finds for initialID and labels;
        /// ValidateError runs first, as in VolumeTryLogin.
        /// </summary>
        public IList<DmsVersion> VolumeGetDmsVersions(DmsVolume volume, string initialID, IList<Label> labels)
        {
            ValidateError(volume, "VolumeGetDmsVersions");

            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetDmsVersions(volume, initialID, labels);
            }
        }

        /// <summary>
        /// Single-version counterpart of VolumeGetDmsVersions with the same validation and routing.
        /// </summary>
        public DmsVersion VolumeGetDmsVersion(DmsVolume volume, string initialID, IList<Label> labels)
        {
            ValidateError(volume, "VolumeGetDmsVersion");

            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetDmsVersion(volume, initialID, labels);
            }
        }

        /// <summary>
        /// The content type for filename is decided by the volume's own repository, so the same
        /// name can map differently on different endpoints.
        /// </summary>
        public ContentType VolumeGetContentType(DmsVolume volume, string filename)
        {
            ValidateError(volume, "VolumeGetContentType");

            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetContentType(volume, filename);
            }
        }

        public List<string> VolumeGetNativeDocTypes(DmsVolume volume)
        {
            ValidateError(volume, "VolumeGetNativeDocTypes");

            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetNativeDocTypes(volume);
            }
        }

        public DmsFolder VolumeGetRootFolder(DmsVolume volume)
        {
            ValidateError(volume, "VolumeGetRootFolder");

            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                return repository.VolumeGetRootFolder(volume);
            }
        }

        /// <summary>
        /// Runs the three checks in order instead of calling ValidateError: null volume, then null
        /// or empty DmsRepositoryName, then a name missing from EndPointToDriver. Each one logs
        /// when error logging is enabled and then throws ArgumentException. username and password
        /// are passed through unchanged.
        /// </summary>
        public void VolumeLogin(DmsVolume volume, string username, string password)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeLogin volume is null");
                throw new ArgumentException("Argument exception in VolumeLogin volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeLogin volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeLogin volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeLogin volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeLogin volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }
            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                repository.VolumeLogin(volume, username, password);
            }
        }

        /// <summary>
        /// Routed by the first volume's repository name; the name lookup itself is done by that
        /// repository, and volumeList must hold at least one volume or ArgumentException is thrown.
        /// </summary>
        public DmsVolume VolumeListGetVolume(IList<DmsVolume> volumeList, string volumeName)
        {
            if (volumeList == null || !volumeList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListGetVolume volumeList is null");
                throw new ArgumentException("Argument exception in VolumeListGetVolume volumeList is null");
            }
            if (string.IsNullOrEmpty(volumeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListGetVolume volumeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeListGetVolume volumeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volumeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListGetVolume volumeList.First().DmsRepositoryName is unknown: " + volumeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeListGetVolume volumeList.First().DmsRepositoryName is unknown: " + volumeList.First().DmsRepositoryName);
            }
            using (var repository = EndPointToRepository(volumeList.First().DmsRepositoryName))
            {
                return repository.VolumeListGetVolume(volumeList, volumeName);
            }
        }

        /// <summary>
        /// Same routing and checks as VolumeListGetVolume, with objectID handed to the repository
        /// to find the matching volume.
        /// </summary>
        public DmsVolume VolumeListFindVolumeFromID(IList<DmsVolume> volumeList, string objectID)
        {
            if (volumeList == null || !volumeList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListFindVolumeFromID volumeList is null");
                throw new ArgumentException("Argument exception in VolumeListFindVolumeFromID volumeList is null");
            }
            if (string.IsNullOrEmpty(volumeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListFindVolumeFromID volumeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeListFindVolumeFromID volumeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volumeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListFindVolumeFromID volumeList.First().DmsRepositoryName is unknown: " + volumeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeListFindVolumeFromID volumeList.First().DmsRepositoryName is unknown: " + volumeList.First().DmsRepositoryName);
            }
            using (var repository = EndPointToRepository(volumeList.First().DmsRepositoryName))
            {
                return repository.VolumeListFindVolumeFromID(volumeList, objectID);
            }
        }

        /// <summary>
        /// Only volumeList is validated and used for routing; list goes to the repository as is,
        /// even when null or empty. Because of the emptiness check, the target list must already
        /// hold at least one volume.
        /// </summary>
        public void VolumeListAddRangeOfVolumes(IList<DmsVolume> volumeList, IList<DmsVolume> list)
        {
            if (volumeList == null || !volumeList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListAddRangeOfVolumes volumeList is null");
                throw new ArgumentException("Argument exception in VolumeListAddRangeOfVolumes volumeList is null");
            }
            if (string.IsNullOrEmpty(volumeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListAddRangeOfVolumes volumeList.First().DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeListAddRangeOfVolumes volumeList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volumeList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeListAddRangeOfVolumes volumeList.First().DmsRepositoryName is unknown: " + volumeList.First().DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeListAddRangeOfVolumes volumeList.First().DmsRepositoryName is unknown: " + volumeList.First().DmsRepositoryName);
            }
            using (var repository = EndPointToRepository(volumeList.First().DmsRepositoryName))
            {
                repository.VolumeListAddRangeOfVolumes(volumeList, list);
            }
        }

        /// <summary>
        /// Same three checks as VolumeLogin, in the same order, before the repository for the
        /// volume is opened and asked to log out.
        /// </summary>
        public void VolumeLogout(DmsVolume volume)
        {
            if (volume == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeLogout volume is null");
                throw new ArgumentException("Argument exception in VolumeLogout volume is null");
            }
            if (string.IsNullOrEmpty(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeLogout volume.DmsRepositoryName is null");
                throw new ArgumentException("Argument exception in VolumeLogout volume.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in VolumeLogout volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
                throw new ArgumentException("Argument exception in VolumeLogout volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
            }
            using (var repository = EndPointToRepository(volume.DmsRepositoryName))
            {
                repository.VolumeLogout(volume);
            }
        }
    }
}
