/*
 * Column names for property values, with Name, TypeCode and Value beside a PropertyKey.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoPropertyValueColumn
    {
        public const string PropertyValueKey = "PropertyValueKey";
        public const string PropertyKey = "PropertyKey";
        public const string Name = "Name";
        public const string TypeCode = "TypeCode";
        public const string Value = "Value";
    }
}
