/*
 * Declares VelvovoConfig writes with nullable-long results and deletion by key or by config name.
 * It also declares reads of all configs, of configs by name, or of one entity by section and name.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBConfigRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoConfig param);
        long? Update(VelvovoConfig param);
        long? Delete(long param);
        DataSet GetAllConfigs();
        long? DeletebyName(String configName);
        DataSet GetConfigs(string configName);
        VelvovoConfig GetConfig(string configSection, string configName);
    }
}
