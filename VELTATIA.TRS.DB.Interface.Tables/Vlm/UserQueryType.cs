/*
 * Integer codes 1 through 5 for kinds of user query, from GetCount to GetPassword.
 */
namespace VELTATIA.TRS.DB.Interface.Tables.Vlm
{
    public class UserQueryType
    {
		public const int GetCount = 1;
		public const int GetAllUserList = 2;
		public const int GetUserName = 3;
		public const int GetUserByUserKey = 4;
        public const int GetPassword = 5;
    }
}
