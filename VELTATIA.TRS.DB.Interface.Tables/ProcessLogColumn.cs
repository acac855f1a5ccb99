/*
 * Column names for process log rows, with JobKey, ItemKey and SubItemKey matching JobQueueColumn
 * strings, subject and error type columns, and a resource id with parameters.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class ProcessLogColumn
    {
        public const string LogKey = "LogKey";
        public const string JobKey = "JobKey";
        public const string ItemKey = "ItemKey";
        public const string SubItemKey = "SubItemKey";
        public const string ProcessType = "ProcessType";
        public const string ProcessDate = "ProcessDate";
        public const string SubjectKey = "SubjectKey";
        public const string SubjectType = "SubjectType";
        public const string ErrorType = "ErrorType";
        public const string StringResourceId = "StringResourceId";
        /// <summary>
        /// Param0 to Param5, together with StringResourceId, repeat the strings of
        /// HistoryObjectColumn.
        /// </summary>
        public const string Param0 = "Param0";
        public const string Param1 = "Param1";
        public const string Param2 = "Param2";
        public const string Param3 = "Param3";
        public const string Param4 = "Param4";
        public const string Param5 = "Param5";
        /// <summary>
        /// LeafID matches the value of LeafObjectColumn.LeafId.
        /// </summary>
        public const string LeafID = "LeafID";

    }
}
