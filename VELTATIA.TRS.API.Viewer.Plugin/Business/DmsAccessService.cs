/*
 * Validates DMS paths for the viewer and lists which DMS types the license allows. CheckValidPath
 * splits a path into driver, volume and volume path through the meta repository, then asks the DMS
 * manager for the driver's service endpoint and looks up the volume. Paths that start with a
 * backslash are decided by the repository's access check; other paths are decided by actually
 * fetching the folder. IsAuthenticated and GetRootFolder are its public helpers. The repository
 * and manager are created on first use and then shared by every call on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Viewer.License;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class DmsAccessService : ViewerBaseBusiness
    {
        /// <summary>
        /// Created from the injected factory on the first .Value access; every later call reuses
        /// that one instance.
        /// </summary>
        private readonly Lazy<IDmsMetaRepository> _dmsRepo;
        private readonly Lazy<IDmsManager> _dmsManager;

        public DmsAccessService(Func<IDmsMetaRepository> dmsMetaRepositoryFactory,
                                Func<IDmsManager> dmsManagerFactory)
        {
            _dmsRepo = new Lazy<IDmsMetaRepository>(dmsMetaRepositoryFactory);
            _dmsManager = new Lazy<IDmsManager>(dmsManagerFactory);
        }

        /// <summary>
        /// Gets the list valid.
        /// </summary>
        /// <returns></returns>
        public List<string> GetListValid()
        {
            // Resolved from the container on each call with a single constructor argument; the
            // supported DMS types come from the license and are copied into a new list.
            var dmsSetting = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.Resolve<ILicenseManagement>(new List<object>()
            {
                ""
            });

            return dmsSetting.DmsTypeSupported.ToList();
        }

        /// <summary>
        /// CheckValidPath
        /// </summary>
        public DmsDriverValidation? CheckValidPath(string path)
        {
            // Declared outside the try so the catch can report whatever driver and volume the
            // split produced before a failure; if SplitFullName itself throws, they stay empty.
            var driver = string.Empty;
            var volume = string.Empty;
            var volumePath = string.Empty;

            try
            {
                _dmsRepo.Value.SplitFullName(path, out driver, out volume, out volumePath);
                var serviceEndpoint = _dmsManager.Value.GetDriverServiceEndpoint(driver);

                // An unknown driver, or one without a service endpoint, gives an invalid result
                // with empty driver and volume instead of an exception.
                if (string.IsNullOrEmpty(driver) || string.IsNullOrEmpty(serviceEndpoint))
                {
                    return new DmsDriverValidation
                    {
                        Driver = string.Empty,
                        Volume = string.Empty,
                        VolumeCanAccess = false,
                        IsValidPath = false
                    };
                }

                var targetVolume = _dmsRepo.Value.GetVolume(serviceEndpoint, volume);
                // A volume the endpoint doesn't know gives IsValidPath false but, unlike the case
                // above, keeps the parsed driver and volume.
                if (targetVolume == null)
                {
                    return new DmsDriverValidation
                    {
                        Driver = driver,
                        Volume = volume,
                        VolumeCanAccess = false,
                        IsValidPath = false
                    };
                }

                if (!string.IsNullOrEmpty(path) && path.StartsWith(@"\"))
                {
                    // Normalizes volumePath to end in one backslash: "\" becomes empty, meaning
                    // the volume root, and "\Docs" becomes "\Docs\". An empty volume path counts
                    // as accessible without asking the repository.
                    if (!string.IsNullOrEmpty(volumePath))
                    {
                        if (volumePath == @"\")
                        {
                            volumePath = "";
                        }
                        else if (!volumePath.EndsWith(@"\"))
                        {
                            volumePath += @"\";
                        }

                    }
                    if (string.IsNullOrEmpty(volumePath) || _dmsRepo.Value.VolumeHasAccess(targetVolume, volumePath))
                    {
                        // Only this accessible case tries a volume login to fill IsMapping; the
                        // denied case below leaves it unset.
                        return new DmsDriverValidation
                        {
                            Driver = driver,
                            Volume = volume,
                            VolumeCanAccess = true,
                            IsValidPath = true,
                            IsMapping = IsAuthenticated(targetVolume)
                        };
                    }
                    else
                    {
                        return new DmsDriverValidation
                        {
                            Driver = driver,
                            Volume = volume,
                            VolumeCanAccess = false,
                            IsValidPath = true
                        };
                    }
                }

                // Other paths are checked by fetching the folder, and VolumeCanAccess is true only
                // when a folder comes back; the login for IsMapping runs before the fetch.
                bool isMapping = IsAuthenticated(targetVolume);
                DmsFolder? rootFolderTest = null;
                if (path == string.Empty || path == @"\")
                {
                    rootFolderTest = GetRootFolder(targetVolume, driver, volume);
                }
                else {
                    rootFolderTest = _dmsRepo.Value.VolumeGetDmsFolder(targetVolume, volumePath);
                }

                return new DmsDriverValidation
                {
                    Driver = driver,
                    Volume = volume,
                    VolumeCanAccess = rootFolderTest != null,
                    IsValidPath = true,
                    IsMapping = isMapping

                };
            }
            catch (Exception ex)
            {

                // Failures are classified by message text, case-insensitively: IsMapping is false
                // only when the message contains "failed to login at volume", and IsValidPath is
                // false only when it contains "failed to access the path". VolumeCanAccess is not
                // set here.
                return new DmsDriverValidation
                {
                    Driver = driver,
                    Volume = volume,
                    IsMapping = !ex.Message.ToLower().Contains("failed to login at volume"),
                    IsValidPath = !ex.Message.ToLower().Contains("failed to access the path")
                };
            }
        }

        /// <summary>
        /// Fetches the volume's root folder and fills its FullPath when that is null. It uses the
        /// first FullNames entry if any entry is non-empty; otherwise it uses driver, volume and
        /// "\" combined by the repository. If the combine returns false, FullPath stays null, and a
        /// null root folder is returned as is.
        /// </summary>
        public DmsFolder? GetRootFolder(DmsVolume targetVolume, string driver, string volume)
        {
            var dmsFolder = _dmsRepo.Value.VolumeGetRootFolder(targetVolume);
            if (dmsFolder != null && dmsFolder.FullPath == null)
            {
                if (dmsFolder.FullNames.Any(name => !string.IsNullOrEmpty(name)))
                {
                    dmsFolder.FullPath = dmsFolder.FullNames[0];
                }
                else if(_dmsRepo.Value.CombineFullName(driver, volume, @"\", out string fullpath))
                {
                    dmsFolder.FullPath = fullpath;
                }
            }
            return dmsFolder;
        }

        /// <summary>
        /// The volumes of the DMS driver that the credential reaches; null when the driver cannot
        /// list them.
        /// </summary>
        public List<VELTATIA.TRS.Viewer.DmsUtility.DmsVolume> GetVolumes(string dmsDriver, DmsCredential dmsCredential)
        {
            return VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetVolumes(dmsDriver, dmsCredential);
        }

        /// <summary>
        /// True only when the repository has a logged-on user with a DMS mapping and VolumeTryLogin
        /// for that user on this volume returns zero or more; a negative result such as -1 gives
        /// false.
        /// </summary>
        public bool IsAuthenticated(DmsVolume volume)
        {
            if (_dmsRepo.Value?.LoggedOnUser != null && _dmsRepo.Value.LoggedOnUser.HasDmsMapping())
            {
                if (_dmsRepo.Value.VolumeTryLogin(_dmsRepo.Value.LoggedOnUser, volume) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
