/*
 * Declares VelvovoRegistry add, update and delete, all returning nullable longs, plus one
 * parameterless DataSet read through OpenRegistry.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBRegistryRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoRegistry param);
        long? Update(VelvovoRegistry param);
        long? Delete(long param);
        DataSet OpenRegistry();
    }
}
