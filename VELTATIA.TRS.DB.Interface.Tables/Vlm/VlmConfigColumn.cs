/*
 * Config column names in the Vlm namespace, identical to those in ConfigColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables.Vlm
{
    public class VlmConfigColumn
    {
        public const string ConfigKey = "ConfigKey";
        public const string ConfigName = "ConfigName";
        public const string ValueName = "ValueName";
        public const string StringValue = "StringValue";
    }
}
