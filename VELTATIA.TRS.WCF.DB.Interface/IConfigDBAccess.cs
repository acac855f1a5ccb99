/*
 * Config repository over VelvovoConfig that adds delete by name, a full DataSet listing, and
 * lookup of one config. DeletebyName takes only a name, while GetConfig needs a section as well.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IConfigDBAccess : IRepository<VELTATIA.TRS.Common.Data.Domain.VelvovoConfig>
    {
        long? DeletebyName(string configName);
        DataSet GetAllConfigs();
        VELTATIA.TRS.Common.Data.Domain.VelvovoConfig GetConfig(string configSection, string configName);
    }
}
