using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBVolumeService served in process by VolumeDBAccess.
    /// </summary>
    public class DBVolumeService : VolumeDBAccess, IDBVolumeService
    {
    }
}
