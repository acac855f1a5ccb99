/*
 * Reads appSettings values from an app.config file inside the folder given to the constructor. The
 * file is opened and parsed on the first read of PluginConfig, which GetConfigValue triggers. The
 * parsed Configuration is then cached, so later edits to the file are not seen unless PluginConfig
 * is assigned again. A key that is absent makes Settings[configName] null, so GetConfigValue
 * throws NullReferenceException.
 */
using System.Configuration;

namespace VELTATIA.TRS.API.Core.Services
{
    public class PluginConfigurationService
    {
        private string _configPath { get; set; }
        private Configuration _pluginConfig;

        public PluginConfigurationService(string configPath)
        {
            _configPath = configPath;
        }

        protected Configuration PluginConfig
        {
            get
            {
                if (_pluginConfig == null)
                {
                    string pluginConfigPath = VELTATIA.TRS.Common.Win.IO.Path.Combine(_configPath, "app.config");
                    var configFileMap = new ExeConfigurationFileMap();
                    configFileMap.ExeConfigFilename = pluginConfigPath;
                    _pluginConfig = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
                }
                return _pluginConfig;
            }
            set
            {
                _pluginConfig = value;
            }
        }

        public string GetConfigValue(string configName)
        {
            return PluginConfig.AppSettings.Settings[configName].Value;
        }
    }
}
