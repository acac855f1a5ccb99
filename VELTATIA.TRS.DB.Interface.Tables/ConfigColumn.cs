/*
 * Config table column names; VlmConfigColumn declares the identical four strings, so keep both
 * aligned.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class ConfigColumn
    {
        public const string ConfigKey = "ConfigKey";
        public const string ConfigName = "ConfigName";
        public const string ValueName = "ValueName";
        public const string StringValue = "StringValue";
    }
}
