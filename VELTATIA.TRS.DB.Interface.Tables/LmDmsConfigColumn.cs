/*
 * Column names for DMS configuration rows, with ApplicationName, DmsRenditionKey and UserID
 * columns and the same ValueName and StringValue strings as ConfigColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmDmsConfigColumn
    {
        public const string DmsConfigKey = "DmsConfigKey";
        public const string ApplicationName = "ApplicationName";
        public const string DmsRenditionKey = "DmsRenditionKey";
        public const string UserID = "UserID";
        public const string ValueName = "ValueName";
        public const string StringValue = "StringValue";
        public const string ActionDate = "ActionDate";
    }
}
