using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Administration.Service.Impl
{
    public partial class AdministrationService
    {
        /// <summary>The settings row with the entry name; null when there is none.</summary>
        public ConfigEntity GetConfigsByKeyName(string keyName)
        {
            return string.IsNullOrEmpty(keyName) ? null : GetConfigDBAccess().GetConfigByConfigEntry(keyName);
        }
    }
}
