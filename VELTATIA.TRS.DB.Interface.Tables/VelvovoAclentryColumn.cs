/*
 * Column names for access-control entries, pairing an object key and type with a UserKey, a
 * Privilege and a ProductKey.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoAclentryColumn
    {
         public const string AclEntryKey = "AclEntryKey";
        public const string ObjectKey = "ObjectKey";
        public const string ObjectType = "ObjectType";
        public const string UserKey = "UserKey";
        public const string Privilege = "Privilege";
        public const string ProductKey = "ProductKey";
    }
}
