/*
 * Column names for application records: key, name, number, type, description, creation date and an
 * IsDeleted column.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Store application information
    /// </summary>
    public class EctdApplicationColumn
    {
        public const string ApplicationKey = "ApplicationKey";
        public const string ApplicationName = "ApplicationName";
        public const string ApplicationNumber = "ApplicationNumber";
        public const string ApplicationType = "ApplicationType";
        public const string Description = "Description";
        public const string CreationDate = "CreationDate";
        /// <summary>
        /// The same IsDeleted string is declared by several other classes here, such as
        /// FolderObjectColumn and NodeGroupColumn.
        /// </summary>
        public const string IsDeleted = "IsDeleted";


    }
}
