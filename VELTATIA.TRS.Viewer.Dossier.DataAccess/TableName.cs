/*
 * Gives table names used directly in SQL: the index tables plus four comment and comment history
 * tables.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Tables the dossier data access names directly.</summary>
    internal static class TableName
    {
        public const string TBL_ARCHIVEDOSSIER = "VWR_ArchiveDossier";
        public const string TBL_ATTRIBUTENAME = "VWR_Indx_AttributeName";
        public const string TBL_GROUPEDSUBMISSION = "VWR_GroupedSubmission";
        public const string TBL_INDXSUBMISSION = "VWR_Indx_Submission";
        public const string TBL_METADATA = "VWR_Indx_Metadata";
        /// <summary>
        /// The ECTD_ and VWR_ comment tables come in pairs, each with its own history table.
        /// </summary>
        public const string ECTD_COMMENT = "ECTD_COMMENT";
        public const string ECTD_COMMENTHISTORY = "ECTD_COMMENTHISTORY";
        public const string VWR_ECTD_COMMENT = "VWR_ECTD_COMMENT";
        public const string VWR_COMMENTHISTORY = "VWR_COMMENTHISTORY";
    }
}
