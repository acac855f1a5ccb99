/*
 * Column names for registry values, with the same Name, TypeCode and Value strings as
 * VelvovoPropertyValueColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoRegistryValueColumn
    {
        public const string RegistryValueKey = "RegistryValueKey";
        public const string RegistryKey = "RegistryKey";
        public const string Name = "Name";
        public const string TypeCode = "TypeCode";
        public const string Value = "Value";
    }
}
