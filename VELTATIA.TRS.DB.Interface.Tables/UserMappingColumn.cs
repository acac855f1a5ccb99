/*
 * Column names for user mapping rows, with Dms, Volume, MappedUserName and EncryptedPassword
 * beside UserKey.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class UserMappingColumn
    {
        public const string UserMappingKey = "UserMappingKey";
        public const string Dms = "Dms";
        public const string Volume = "Volume";
        public const string MappedUserName = "MappedUserName";
        public const string EncryptedPassword = "EncryptedPassword";
        public const string UserKey = "UserKey";
    }
}
