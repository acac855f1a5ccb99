/*
 * Column names for user rows: identity and name parts, Email, Domain, status and category,
 * EncryptedPassword, logon and password-change dates, and SsoProfile and FederatedUser columns.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class TrsUserColumn
    {
        public const string UserKey = "UserKey";
        public const string Type = "Type";
        public const string UserName = "UserName";
        public const string Description = "Description";
        /// <summary>
        /// IsSystem and IsDeleted use the same strings as the flags in other classes here, such as
        /// CustomStatusColumn and FolderObjectColumn.
        /// </summary>
        public const string IsSystem = "IsSystem";
        public const string EncryptedPassword = "EncryptedPassword";
        public const string Status = "Status";
        public const string FirstName = "FirstName";
        public const string MiddleInitial = "MiddleInitial";
        public const string LastName = "LastName";
        public const string Email = "Email";
        public const string LastLogonDate = "LastLogonDate";
        public const string PasswordChangeDate = "PasswordChangeDate";
        public const string Domain = "Domain";
        public const string SsoProfile = "SsoProfile";
        public const string FederatedUser = "FederatedUser";
        public const string UserCategory = "UserCategory";
        public const string IsDeleted = "IsDeleted";

        
    }
}
