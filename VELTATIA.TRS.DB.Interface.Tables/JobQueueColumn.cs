/*
 * Column names for job queue rows: job type, status and priority, the user and server names,
 * creation, start and end dates, options and parameter, and separate Error, Warning and
 * Information columns.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Work to do!
    /// </summary>
    public class JobQueueColumn
    {
		public const string JobKey = "JobKey";

		public const string JobType = "JobType";

		public const string JobStatus = "JobStatus";

		public const string UserName = "UserName";

		/// <summary>
		/// ItemKey and SubItemKey pair with ItemName and SubItemName, which are declared at the end
		/// of the class.
		/// </summary>
		public const string ItemKey = "ItemKey";

        public const string SubItemKey = "SubItemKey";

		public const string Priority = "Priority";

		public const string Options = "Options";

		public const string ServerName = "ServerName";

		public const string CreationDate = "CreationDate";

		public const string StartDate = "StartDate";

		public const string EndDate = "EndDate";

		public const string Parameter = "Parameter";

		public const string Error = "Error";

		public const string Warning = "Warning";

		public const string Information = "Information";

		public const string ProductKey = "ProductKey";

        public const string ItemName = "ItemName";

        public const string SubItemName = "SubItemName";
    }
}
