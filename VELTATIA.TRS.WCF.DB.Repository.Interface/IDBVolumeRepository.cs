/*
 * Declares volume data access on the generic repository. It adds a nullable lock status per volume
 * key and a DataSet of all volumes.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBVolumeRepository : IDBAccess, IDisposable, IRepository<IpubVolume>
    {
        int? GetLockStatus(long volumeKey);
        DataSet GetVolumes();
    }
}
