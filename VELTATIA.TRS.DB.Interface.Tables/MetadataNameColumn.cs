/*
 * Column names for metadata names, with separate ExplorerUse and SystemUse columns.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class MetadataNameColumn
    {
        public const string MetadataNameKey = "MetadataNameKey";
        public const string Name = "Name";
        public const string ExplorerUse = "ExplorerUse";
        public const string SystemUse = "SystemUse";
    }
}
