/*
 * Keeps the column names that row reads index by in one place, so a renamed column is changed
 * once.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Columns of the comment, workflow and user rows the dossier data access reads.</summary>
    internal static class DBColumnName
    {
        /// <summary>
        /// DataRow lookups by name fall back to a case-insensitive match, so these names still find
        /// the lower-case columns that PostgreSQL returns for unquoted identifiers.
        /// </summary>
        public const string ActionCode = "ActionCode";
        public const string ActionDate = "ActionDate";
        public const string CommentKey = "CommentKey";
        public const string DossierKey = "DossierKey";
        public const string Email = "Email";
        public const string FirstName = "FirstName";
        public const string Id = "Id";
        public const string IsDeleted = "IsDeleted";
        public const string LastName = "LastName";
        public const string ManualStatus = "ManualStatus";
        public const string MiddleInitial = "MiddleInitial";
        public const string Param0 = "Param0";
        public const string Param1 = "Param1";
        public const string Param2 = "Param2";
        public const string Param3 = "Param3";
        public const string Param4 = "Param4";
        public const string Param5 = "Param5";
        public const string ReasonForChange = "ReasonForChange";
        public const string ReviewSequence = "ReviewSequence";
        public const string SectionPath = "SectionPath";
        public const string Status = "Status";
        public const string StringResourceId = "StringResourceId";
        public const string Type = "Type";
        public const string UpdatedDate = "UpdatedDate";
        public const string UserId = "UserId";
        public const string UserKey = "UserKey";
        public const string UserName = "UserName";
        public const string WorkflowStatusId = "WorkflowStatusId";
    }
}
