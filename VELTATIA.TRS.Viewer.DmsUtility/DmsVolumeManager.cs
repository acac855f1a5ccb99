/*
 * Keeps a process-wide record of DMS volumes: a lazily loaded list of Documentum volumes and a
 * table of volume types that callers set. Every call to GetDmsVolumeManagerInstance replaces the
 * shared static credential. The volume list, however, is fetched once, using whichever credential
 * is set when DocumentumVolumes is first read. GetDMSVolume maps a full path to its volume by
 * root-folder prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    public class DmsVolumeManager
    {
        private static readonly Lazy<DmsVolumeManager> _instance = new Lazy<DmsVolumeManager>
           (() => new DmsVolumeManager());
        private Dictionary<string, DmsVolumeType> volumeDic;
        private List<DmsVolume> _documentumVolumes;
        private static DmsCredential _dmsCredential;
        private static DmsCredential DmsCredential
        {
            get
            {
                DmsCredential dmsCredential = null;
                if (_dmsCredential != null)
                {
                    dmsCredential = _dmsCredential;
                }
                return dmsCredential;
            }
        }
        private DmsVolumeManager() { volumeDic = new Dictionary<string, DmsVolumeType>(); }
        public static DmsVolumeManager GetDmsVolumeManagerInstance(DmsCredential dmsCredential)
        {
            _dmsCredential = dmsCredential;
            return _instance.Value;
        }
        /// <summary>
        /// Adds or overwrites by volume name, so the last call for a name wins.
        /// </summary>
        public void UpdateDmsVolumeType(DmsVolume volume, DmsVolumeType volumeType)
        {
            if (volumeDic.Keys.Contains(volume.Name))
            {
                volumeDic[volume.Name] = volumeType;
            }
            else
            {
                volumeDic.Add(volume.Name, volumeType);
            }

        }
        /// <summary>
        /// A name that was never registered gives DmsVolumeType.NA instead of throwing.
        /// </summary>
        public DmsVolumeType GetVolumeType(String volumeName)
        {
            if (volumeDic.Keys.Contains(volumeName))
            {
                return volumeDic[volumeName];
            }
            else
                return DmsVolumeType.NA;
        }
        public List<DmsVolume> DocumentumVolumes
        {
            get
            {
                if (_documentumVolumes == null)
                {
                    _documentumVolumes = DmsAccessUtil.GetVolumes("Documentum", DmsCredential);
                }
                return _documentumVolumes;
            }
        }
        /// <summary>
        /// Returns the first volume in list order whose RootFolderPath starts fullPath, using
        /// String.StartsWith's culture-sensitive comparison. When nothing matches, it returns an
        /// empty volume rather than null.
        /// </summary>
        public DmsVolume GetDMSVolume(string fullPath)
        {
            foreach (DmsVolume volume in DocumentumVolumes)
            {
                if (fullPath.StartsWith(volume.RootFolderPath))
                {
                    return volume;
                }
            }
            return new DmsVolume() { Name = "", RootFolderPath = "" };
        }
    }
}
