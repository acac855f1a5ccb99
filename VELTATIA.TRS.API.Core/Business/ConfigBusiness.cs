using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Configuration.Interface;
using log4net;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Handles all config related actions for API requests
    /// </summary>
    public class ConfigBusiness : IDisposable
    {
        /// <summary>
        /// This is the value name of the override read in GetMaximumPasswordLength.
        /// </summary>
        const string _maximumPasswordDefault = "Maximum Password";
        const string _passwordSettingsKey = "Password Settings";
        const string _maximumPasswordLengthKey = "Maximum Password Length";
        /// <summary>
        /// The fallback used when neither password length setting yields a value.
        /// </summary>
        const int _defaultPasswordLength = 64;

        [Dependency]
        public Func<IConfig> CreateConfig { get; set; }

        private IConfig _configService = null;
        /// <summary>
        /// Created on first use and cached until Dispose clears it.
        /// </summary>
        protected IConfig ConfigService
        {
            get
            {
                if (_configService == null && this.CreateConfig != null)
                {
                    this._configService = this.CreateConfig();
                }
                return this._configService;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VELTATIA.TRS.API.Core.Business.ConfigBusiness"/> class.
        /// </summary>
        public ConfigBusiness()
        {
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        ///<summary>
        ///Gets a list of configurations which have the matching configuration name
        ///</summary>
        ///<param name="configName"></param>
        ///<returns></returns>
        public IList<ConfigModel> GetConfigs(string configName)
        {
            try
            {
                var collection = ConfigService.GetConfigList(configName);
                IList<ConfigModel> config = new List<ConfigModel>(collection.Count);
                ConfigModel configModel = new ConfigModel();
                if (collection != null)
                {
                    foreach (IConfig cfg in collection)
                    {
                        config.Add(configModel.Data2Model(cfg));
                    }
                }

                return config;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get config", ex);
            }
            // On failure this returns null, which callers can tell apart from an empty list.
            return null;
        }

        ///<summary>
        ///Gets the specified configuration by configuration name and value name
        ///</summary>
        ///<returns></returns>
        ///<param name="configName"></param>
        ///<param name="valueName"></param>
        public ConfigModel GetConfig(string configName, string valueName)
        {
            try
            {
                var config = ConfigService.GetConfig(configName, valueName);
                if (config != null)
                    return new ConfigModel().Data2Model(config);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get config", ex);
            }
            // Returns null both when the config is missing and when the read fails.
            return null;
        }

        ///<summary>
        ///Gets a setting of a package: the value stored for its region and dtd first
        ///("valueName.region.dtd"), then the stored value, then the package's own default
        ///</summary>
        ///<param name="configName"></param>
        ///<param name="valueName"></param>
        ///<param name="customSettings">the package's defaults, with its "region" and "dtd"</param>
        public ConfigModel GetConfig(string configName, string valueName, IDictionary<string, string> customSettings)
        {
            customSettings.TryGetValue("region", out var region);
            customSettings.TryGetValue("dtd", out var dtd);

            var result = GetConfig(configName, $"{valueName}.{region}.{dtd}") ?? GetConfig(configName, valueName);
            if (result == null && customSettings.TryGetValue(valueName, out var defaultValue))
            {
                result = new ConfigModel { ConfigName = configName, ValueName = valueName, StringValue = defaultValue };
            }
            return result;
        }

        ///<summary>
        ///Sets and saves the configuration to the db
        ///</summary>
        ///<returns></returns>
        ///<param name="model"></param>
        public bool SetConfig(ConfigModel model)
        {
            try
            {
                // Takes a fresh instance from the factory rather than the cached ConfigService.
                // The model's values are copied onto it before Save.
                var config = CreateConfig();
                config = new ConfigModel().Model2Data(model, config);
                config.Save();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save config", ex);
                // Failures are logged and reported as false instead of being thrown.
                return false;
            }

        }

        public int GetMaximumPasswordLength()
        {
            // Each read passes its fallback to GetInt32. "Maximum Password Length" falls back to
            // 64, and "Maximum Password" falls back to that result. For example: neither setting
            // gives 64, a length of 32 alone gives 32, and 32 with an override of 128 gives 128.
            var maximumPasswordLength = ConfigService.GetConfig(_passwordSettingsKey, _maximumPasswordLengthKey).GetInt32(_defaultPasswordLength);
            return ConfigService.GetConfig(_passwordSettingsKey, _maximumPasswordDefault).GetInt32(maximumPasswordLength);
        }

        #region IDisposable Support


        /// <summary>
        /// Only drops the cached reference, so the next use creates a new one.
        /// </summary>
        public void Dispose()
        {
            _configService = null;
        }
        #endregion

    }
}
