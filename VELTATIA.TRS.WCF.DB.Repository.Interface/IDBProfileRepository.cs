/*
 * Extends IRepository<ValProfile> with DataSet reads by a region string, optionally narrowed by a
 * version string.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBProfileRepository : IDBAccess, IDisposable, IRepository<ValProfile>
    {
        DataSet GetProfileByRegion(string region);
        DataSet GetProfileByRegionAndVersion(string region, string version);
    }
}
