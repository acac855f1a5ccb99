/*
 * Reads one configuration value by key and lists the configured content types.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsRepositoryGetters
    {
        string GetConfigValue(string key);
        IList<string> GetContentTypesConfigs();
    }
}
