/*
 * Declares VelvovoRegistryValue add, update and delete, all returning nullable longs, plus one
 * parameterless DataSet read through OpenRegistryValue.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBRegistryValueRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoRegistryValue param);
        long? Update(VelvovoRegistryValue param);
        long? Delete(long param);
        DataSet OpenRegistryValue();
    }
}
