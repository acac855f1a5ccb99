using VELTATIA.TRS.WCF.DMS.Domain;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// The folders in a folder's trash, and the user's log-on to a DMS volume: whether the held
    /// credential opens it, a log-on with a DMS user (kept as the user's mapping when asked), the
    /// log-off and whether a credential is cached for it. A driver that is not configured gives
    /// false; a volume it does not have throws VolumeNotFoundException.
    /// </summary>
    public partial class FolderBusiness
    {
        #region Trash

        public async Task<IEnumerable<DmsObject>> GetTrashFolders(string fullPath)
        {
            var folder = await GetFolder(fullPath, true);
            if (folder == null)
            {
                return Enumerable.Empty<DmsObject>();
            }
            return await Task.Run(() => (DmsRepo.TrashRetrieve(folder, null) ?? new List<DmsObject>()).OfType<DmsFolder>().Cast<DmsObject>().ToList());
        }

        #endregion

        #region Log-on

        public async Task<bool> CheckLoginProcedure(string driverName, string volumeName)
        {
            var volume = await GetVolume(driverName, volumeName, false);
            return volume != null && DmsManager.LoginProcedure(volume);
        }

        public async Task<bool> LogOnDMS(string driverName, string volumeName, string userId, string password, bool applyMapping)
        {
            var volume = await GetVolume(driverName, volumeName, false);
            if (volume == null)
            {
                return false;
            }
            if (Log.IsDebugEnabled) Log.Debug($"LogOnDMS: {driverName}/{volumeName} as {userId}, mapping kept: {applyMapping}");
            return DmsManager.LogOnProcedure(volume, null, userId, password, applyMapping);
        }

        public async Task<bool> LogOffDMS(string driverName, string volumeName)
        {
            var volume = await GetVolume(driverName, volumeName, false);
            if (volume == null)
            {
                return false;
            }
            DmsManager.LogOffProcedure(volume);
            return true;
        }

        public async Task<bool> GetIsCachedCredential(string driverName, string volumeName)
        {
            var volume = await GetVolume(driverName, volumeName, false);
            return volume != null && DmsManager.GetIsCachedCredential(volume);
        }

        #endregion
    }
}
