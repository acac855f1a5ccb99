/*
 * Reads keys from a caller-assigned name-value collection, returning null or false while no
 * collection is assigned.
 */
using System.Collections.Specialized;
using System.Linq;


namespace VELTATIA.TRS.Common.Configuration;

public class ValAppSetting
{
    /// <summary>
    /// Stays null until a caller assigns it.
    /// </summary>
    public NameValueCollection AppSettingSection { get; set; }


    public string GetValue(string key)
    {
        return AppSettingSection?[key];
    }


    public bool Contains(string key)
    {
        return AppSettingSection?.AllKeys.Contains(key) ?? false;
    }
}
