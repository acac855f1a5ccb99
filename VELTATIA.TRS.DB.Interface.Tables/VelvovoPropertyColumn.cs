/*
 * Column names for properties: a PropertyKey, a ParentKey and a Name.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoPropertyColumn
    {
        public const string PropertyKey = "PropertyKey";
        public const string ParentKey = "ParentKey";
        public const string Name = "Name";
    }
}
