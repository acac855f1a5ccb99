using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Common.DataAccess
{
    /// <summary>
    /// The viewer's settings rows (ConfigEntity, one XML or text value per entry name) and the
    /// platform's name/value settings (VELVOVOConfig).
    /// </summary>
    public interface IConfigDBAccess
    {
        ConfigEntity GetConfigByConfigEntry(string configEntry);

        ConfigEntity GetConfigByConfigKey(int configKey);

        List<ConfigEntity> GetConfigsByPrefix(string prefix);

        bool AddConfig(ConfigEntity config);

        bool UpdateConfigByEntry(ConfigEntity config);

        bool UpdateConfigByKey(ConfigEntity config);

        bool DeleteConfig(int configKey);

        List<VELVOVOConfig> GetVELVOVOConfigs(string configName);

        VELVOVOConfig GetVELVOVOConfigByNameAndValue(string valueName, string configName);

        bool UpdateVELVOVOConfigs(List<VELVOVOConfig> configs);
    }
}
