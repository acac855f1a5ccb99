/*
 * Column names for submission activity, with UserNameOutput declared apart from the UserName
 * column.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class SubmissionActivityColumn
    {

        public const string UserNameOutput = "UserNameOutput";
        public const string SubmissionKey = "SubmissionKey";
        public const string UserName = "UserName";
        public const string LastActivityDate = "LastActivityDate";
    }
}
