using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.Common.DataAccess
{
    /// <summary>
    /// Base of the administration businesses that keep their settings as configuration rows. Each
    /// helper reads or writes through the configuration data access given at construction; a
    /// failed write is logged and reported as false.
    /// </summary>
    public abstract class BaseConfig
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected IConfigDBAccess _dbAccess;

        protected BaseConfig(IConfigDBAccess dbAccess, TrsVwrUser user)
        {
            _dbAccess = dbAccess;
            CurrentUser = user;
        }

        protected TrsVwrUser CurrentUser { get; set; }

        protected ConfigEntity GetConfigByConfigEntry(string configEntry)
        {
            return _dbAccess.GetConfigByConfigEntry(configEntry);
        }

        protected ConfigEntity GetConfigByConfigKey(int configKey)
        {
            return _dbAccess.GetConfigByConfigKey(configKey);
        }

        protected List<ConfigEntity> GetConfigsByPrefix(string prefix)
        {
            return _dbAccess.GetConfigsByPrefix(prefix);
        }

        protected List<VELVOVOConfig> GetListVELVOVOConfig(string configName)
        {
            return _dbAccess.GetVELVOVOConfigs(configName);
        }

        protected bool AddConfig(ConfigEntity config)
        {
            return Write(() => _dbAccess.AddConfig(config), "add", config);
        }

        /// <summary>Replaces the value of the row with the config's entry name.</summary>
        protected bool UpdateConfig(ConfigEntity config)
        {
            return Write(() => _dbAccess.UpdateConfigByEntry(config), "update", config);
        }

        /// <summary>Replaces entry name and value of the row with the config's key.</summary>
        protected bool UpdateConfigEntry(ConfigEntity config)
        {
            return Write(() => _dbAccess.UpdateConfigByKey(config), "update", config);
        }

        protected bool UpdateStatusConfigEntry(ConfigEntity config)
        {
            return UpdateConfigEntry(config);
        }

        protected bool DeleteConfig(ConfigEntity config)
        {
            return Write(() => _dbAccess.DeleteConfig(config.ConfigKey), "delete", config);
        }

        protected bool DeleteConfigStatusItem(ConfigEntity config)
        {
            return DeleteConfig(config);
        }

        private static bool Write(Func<bool> write, string action, ConfigEntity config)
        {
            try
            {
                return write();
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot {action} the setting '{config?.ConfigEntry}'", ex);
                return false;
            }
        }
    }
}
