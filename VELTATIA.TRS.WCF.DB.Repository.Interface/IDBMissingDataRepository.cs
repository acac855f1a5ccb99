/*
 * Extends IRepository<VelvovoMissingdata> with a full DataSet read and a read filtered by a long
 * mapping key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBMissingDataRepository : IDBAccess, IDisposable, IRepository<VelvovoMissingdata>
    {
        DataSet GetMissingDatasByMappingKey(long mappingKey);
        DataSet RetrieveAll();
    }
}
