/*
 * Declares user mapping data access on the generic repository, with DataSet reads per user,
 * narrowed first by dms and then by volume.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBUserMappingRepository : IDBAccess, IDisposable, IRepository<VelvovoUsermapping>
    {
        DataSet GetUserMappings(long userId);
        DataSet GetUserMappingsOnSpecificDMS(long userId, string dms);
        DataSet GetUserMappingsOnSpecificVolume(long userId, string dms, string volume);
    }
}
