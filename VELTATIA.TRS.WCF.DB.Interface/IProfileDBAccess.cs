/*
 * Extends IRepository for ValProfile with DataSet queries over all profiles, over the profiles of
 * one region, and over one region and version.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IProfileDBAccess : IRepository<ValProfile>
    {
        DataSet RetrieveAll();
        DataSet GetProfileByRegion(string region);
        DataSet GetProfileByRegionAndVersion(string region, string version);
    }
}
