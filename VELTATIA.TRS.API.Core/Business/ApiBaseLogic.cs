/*
 * Base for business classes that builds a PluginConfigurationService from a path given by the
 * subclass on first access and then reuses it. Each subclass must implement Dispose.
 */
using VELTATIA.TRS.API.Core.Services;
using System;

namespace VELTATIA.TRS.API.Core.Business
{
    public abstract class ApiBaseLogic : IDisposable
    {
        private PluginConfigurationService _pluginConfig;

        protected virtual PluginConfigurationService PluginConfig
        {
            get
            {
                if (_pluginConfig == null)
                {
                    _pluginConfig = new PluginConfigurationService(PluginConfigPath);
                }
                return _pluginConfig;
            }
        }

        /// <summary>
        /// This property has no setter, so it stays null unless a subclass overrides it.
        /// </summary>
        protected virtual string PluginConfigPath { get; }

        public abstract void Dispose();
    }
}
