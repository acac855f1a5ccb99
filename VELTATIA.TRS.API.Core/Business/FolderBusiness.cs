using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// DMS folders by full path, native object id or driver and volume. A full path names its
    /// volume, so the volume is found first and the folder looked up inside it. Where
    /// authRequired is set, a user not logged on to the volume gets DmsUnauthenticatedException.
    /// </summary>
    public partial class FolderBusiness : BaseDmsBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string TortenexVaultDriver = "TortenexVault";

        public FolderBusiness(Func<IDmsMetaRepository> dmsMetaRepositoryFactory,
            Func<IDmsManager> dmsManagerFactory,
            Func<IDmsValidation> dmsValidationFactory,
            Func<DmsConfigurationService> dmsConfigFactory)
            : base(dmsMetaRepositoryFactory, dmsManagerFactory, dmsValidationFactory, dmsConfigFactory)
        {
        }

        #region Folders

        public async Task<DmsFolder> GetFolder(string fullPath, bool authRequired)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return null;
            }

            var (dmsVolume, relativePath) = await GetVolumeOfPath(fullPath, authRequired);
            if (dmsVolume == null)
            {
                return null;
            }
            return await Task.Run(() => DmsRepo.VolumeGetDmsFolder(dmsVolume, relativePath));
        }

        /// <summary>
        /// The folder with the given native object id on the volume of the full path; without an
        /// id, the folder at the full path itself.
        /// </summary>
        public async Task<DmsFolder> GetFolder(string fullPath, string nativeObjectID)
        {
            if (string.IsNullOrEmpty(nativeObjectID))
            {
                return await GetFolder(fullPath, true);
            }

            var (dmsVolume, _) = await GetVolumeOfPath(fullPath, true);
            if (dmsVolume == null)
            {
                return null;
            }
            return await Task.Run(() => DmsRepo.VolumeGetDmsObject(dmsVolume, nativeObjectID) as DmsFolder);
        }

        public async Task<IEnumerable<DmsFolder>> GetChildFolders(string fullPath, string nativeObjectID)
        {
            DmsFolder folder = await GetFolder(fullPath, nativeObjectID);
            if (folder == null)
            {
                throw new FolderNotFoundException(string.IsNullOrEmpty(nativeObjectID) ? fullPath : nativeObjectID);
            }
            return await Task.Run(() => DmsRepo.FolderGetFolders(folder));
        }

        public async Task<DmsFolder> GetRootFolder(string driver, string volume)
        {
            DmsVolume dmsVolume = await GetVolume(driver, volume, true);
            if (dmsVolume == null)
            {
                return null;
            }
            return await Task.Run(() => DmsRepo.VolumeGetRootFolder(dmsVolume));
        }

        public async Task<IEnumerable<DmsFolder>> GetFolders(string driver, string volume)
        {
            DmsFolder root = await GetRootFolder(driver, volume);
            if (root == null)
            {
                return new List<DmsFolder>();
            }
            return await Task.Run(() => DmsRepo.FolderGetFolders(root));
        }

        /// <summary>
        /// Creates newFolderPath below the parent folder; without a parent id, below the volume's
        /// root.
        /// </summary>
        public async Task<DmsFolder> CreateFolder(string driver, string volume, string parentObjectId, string newFolderPath)
        {
            DmsVolume dmsVolume = await GetVolume(driver, volume, true);
            DmsFolder parent = await Task.Run(() => string.IsNullOrEmpty(parentObjectId)
                ? DmsRepo.VolumeGetRootFolder(dmsVolume)
                : DmsRepo.VolumeGetDmsObject(dmsVolume, parentObjectId) as DmsFolder);
            if (parent == null)
            {
                throw new FolderNotFoundException(parentObjectId);
            }
            return await Task.Run(() => DmsRepo.FolderCreateFolder(parent, newFolderPath));
        }

        /// <summary>
        /// Creates each path below the volume's root, in the order given.
        /// </summary>
        public async Task<IEnumerable<DmsFolder>> CreateFolders(string driver, string volume, IList<string> newFolderPaths)
        {
            DmsVolume dmsVolume = await GetVolume(driver, volume, true);
            DmsFolder root = await Task.Run(() => DmsRepo.VolumeGetRootFolder(dmsVolume));
            var folders = new List<DmsFolder>();
            foreach (string path in newFolderPaths ?? new List<string>())
            {
                folders.Add(await Task.Run(() => DmsRepo.FolderCreateFolder(root, path)));
            }
            return folders;
        }

        public async Task<DmsFolder> FolderRename(string driver, string volume, string objectId, string newName)
        {
            DmsVolume dmsVolume = await GetVolume(driver, volume, true);
            DmsFolder folder = await Task.Run(() => DmsRepo.VolumeGetDmsObject(dmsVolume, objectId) as DmsFolder);
            if (folder == null)
            {
                throw new FolderNotFoundException(objectId);
            }
            Log.Info($"FolderRename - [{driver}] [{volume}] [{folder.FullPath}] to [{newName}]");
            return await Task.Run(() => DmsRepo.FolderRename(folder, newName));
        }

        #endregion

        #region Models

        public DmsFolderModel ToDmsFolderModel(DmsFolder folder)
        {
            if (folder == null)
            {
                return null;
            }

            string driver = null, volume = null;
            if (!string.IsNullOrEmpty(folder.FullPath))
            {
                DmsRepo.SplitFullName(folder.FullPath, out driver, out volume, out string _);
            }

            return new DmsFolderModel
            {
                Name = folder.Name,
                FullPath = folder.FullPath,
                ObjectID = folder.ObjectID,
                InitialID = folder.InitialID,
                ParentObjectId = folder.ParentObjectId,
                CreationTime = folder.CreationTime,
                LastWriteTime = folder.LastWriteTime,
                NativeType = folder.NativeType,
                Volume = volume,
                Driver = driver
            };
        }

        public bool IsTortenexVault(string dmsRepositoryName)
        {
            return string.Equals(DmsManager.GetDriverName(dmsRepositoryName), TortenexVaultDriver, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The volume a full path names and the path inside it; no volume when none matches.
        /// </summary>
        private async Task<(DmsVolume, string)> GetVolumeOfPath(string fullPath, bool authRequired)
        {
            string relativePath = null;
            DmsVolume dmsVolume;
            try
            {
                dmsVolume = await Task.Run(() => DmsManager.GetDmsVolumeFromFullPath(fullPath, out relativePath));
            }
            catch (NotSupportedException)
            {
                // The DMS manager throws for a path that no driver endpoint serves.
                Log.Info($"GetVolumeOfPath - no volume serves [{fullPath}]");
                return (null, null);
            }
            if (dmsVolume != null && authRequired && !await IsAuthenticated(dmsVolume))
            {
                throw new DmsUnauthenticatedException(DmsManager.GetDriverName(dmsVolume.DmsRepositoryName), dmsVolume.Name);
            }
            return (dmsVolume, relativePath);
        }

        #endregion
    }
}
