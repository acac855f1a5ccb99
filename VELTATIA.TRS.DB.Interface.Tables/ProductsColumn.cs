/*
 * Column names for product rows: key, name, version, patch number and last update time.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class ProductsColumn
    {
        public const string ProductKey = "ProductKey";
        public const string ProductName = "ProductName";
        public const string ProductVersion = "ProductVersion";
        public const string LastUpdated = "LastUpdated";
        public const string PatchNumber = "PatchNumber";
    }
}
