/*
 * Column names for registry keys: RegistryKey, ParentKey and Name.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoRegistryColumn
    {
        public const string RegistryKey = "RegistryKey";
        public const string ParentKey = "ParentKey";
        public const string Name = "Name";
    }
}
