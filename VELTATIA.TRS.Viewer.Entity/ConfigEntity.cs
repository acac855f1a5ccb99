using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Data.OleDb;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// One configuration row. ConfigType comes from the DossierView namespace, so that namespace
    /// must be referenced wherever this entity is used.
    /// </summary>
    public class ConfigEntity
    {
        /// <summary>
        /// Gets or sets the config key.
        /// </summary>
        /// <value>
        /// The config key.
        /// </value>
        public int ConfigKey { get; set; }

        /// <summary>
        /// Gets or sets the config entry.
        /// </summary>
        /// <value>
        /// The config entry.
        /// </value>
        public string ConfigEntry { get; set; }

        /// <summary>
        /// Gets or sets the config value.
        /// </summary>
        /// <value>
        /// The config value.
        /// </value>
        public string ConfigValue { get; set; }


        /// <summary>
        /// Gets or sets the type of the config.
        /// </summary>
        /// <value>
        /// The type of the config.
        /// </value>
        public ConfigType ConfigType { get; set; }

    }
}
