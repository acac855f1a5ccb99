/*
 * Column names for custom statuses; IsSystem uses the same string as AlternateTitleColumn and
 * TrsUserColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class CustomStatusColumn
    {
        public const string CustomStatusKey = "CustomStatusKey";
        public const string StatusName = "StatusName";
        public const string StatusType = "StatusType";
        public const string IsSystem = "IsSystem";
    }
}
