/*
 * Extends IRepository for IpubVolume; GetLockStatus returns a nullable int for one volume key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IVolumeDBAccess : IRepository<IpubVolume>
    {
        int? GetLockStatus(long volumeKey);
        DataSet GetVolumes();
    }
}
