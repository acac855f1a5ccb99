/*
 * Column names for attribute value mapping; MapKey carries the same string as
 * AttributeMappingColumn.MapKey.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class AttributeValueMappingColumn
    {
        public const string ValueKey = "ValueKey";
        public const string MapKey = "MapKey";
        public const string VELVOVOValue = "VELVOVOValue";
        public const string DmsValue = "DmsValue";

    }
}
