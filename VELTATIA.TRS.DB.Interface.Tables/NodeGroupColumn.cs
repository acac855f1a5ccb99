/*
 * Column names for node groups, including ParentKey, ParentTemplateNodeID, SortOrder and
 * IsDeleted, and a PrimarySubmissionKey column separate from SubmissionKey.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Node group column
    /// </summary>
    public class NodeGroupColumn
    { 
        public const string NodeGroupKey = "NodeGroupKey";

        public const string SubmissionKey = "SubmissionKey";

        public const string TemplateKey = "TemplateKey";

        public const string ParentKey = "ParentKey";

        /// <summary>
        /// ParentTemplateNodeID uses the same string as in EctdTemplateColumn.
        /// </summary>
        public const string ParentTemplateNodeID = "ParentTemplateNodeID";

        public const string SortOrder = "SortOrder";

		public const string IsDeleted = "IsDeleted";

		public const string PrimarySubmissionKey = "PrimarySubmissionKey";

    }
}
