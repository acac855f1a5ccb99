/*
 * Column names for history rows: a SubjectKey and SubjectType, separate key columns for
 * applications, submissions, folders, leaves, comments, users, publications, tree nodes, missing
 * data and jobs, and the action's user name, code, date and reason.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class HistoryObjectColumn
	{
		public const string HistoryKey = "HistoryKey";
		public const string SubjectKey = "SubjectKey";
		public const string SubjectType = "SubjectType";
		public const string ApplicationKey = "ApplicationKey";
		public const string SubmissionKey = "SubmissionKey";
		public const string FolderNodeKey = "FolderNodeKey";
		public const string LeafNodeKey = "LeafNodeKey";
		public const string CommentKey = "CommentKey";
		public const string UserKey = "UserKey";
		public const string PublicationKey = "PublicationKey";
		public const string TreeNodeKey = "TreeNodeKey";

        public const string MissingDataKey = "MissingDataKey";

		public const string JobQueueKey = "JobQueueKey";

		public const string ActionCode = "ActionCode";
		public const string UserName = "UserName";
		public const string ActionDate = "ActionDate";
		public const string ReasonForChange = "ReasonForChange";

		public const string StringResourceId = "StringResourceId";

		/// <summary>
		/// Param0 through Param5 give six numbered parameter columns next to StringResourceId;
		/// adding a seventh needs a new constant.
		/// </summary>
		public const string Param0 = "Param0";

		public const string Param1 = "Param1";

		public const string Param2 = "Param2";

		public const string Param3 = "Param3";

		public const string Param4 = "Param4";

		public const string Param5 = "Param5";



    }
}
