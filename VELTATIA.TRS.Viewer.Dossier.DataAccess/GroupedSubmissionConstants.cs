/*
 * Gives the grouped submission table, the attribute name table and their column names as constant
 * strings for SQL text.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Tables and columns of grouped (primary and non-primary) submissions.</summary>
    internal static class GroupedSubmissionConstants
    {
        public const string TABLE_GROUPEDSUBMISSION = "VWR_GroupedSubmission";
        public const string TABLE_INDXATTRNAME = "VWR_Indx_AttributeName";
        /// <summary>
        /// The PR and NPR columns come in pairs, each pairing a dossier key with a submission key,
        /// so one row refers to two dossier and submission pairs.
        /// </summary>
        public const string COL_GROUPSUB_GSUBKEY = "GROUPSUBKEY";
        public const string COL_GROUPSUB_PRDOSSIERKEY = "PRDOSSIERKEY";
        public const string COL_GROUPSUB_PRSUBKEY = "PRSUBKEY";
        public const string COL_GROUPSUB_NPRDOSSIERKEY = "NPRDOSSIERKEY";
        public const string COL_GROUPSUB_NPRSUBKEY = "NPRSUBKEY";
        public const string COL_GROUPSUB_SEQNO = "SequenceNumber";
        /// <summary>
        /// AttrNameKey has the same string as METADATA_FIELD.AttrNameKey.
        /// </summary>
        public const string COL_ATTRINAME_ATTRNAME = "AttrName";
        public const string COL_ATTRINAME_ATTRNKEY = "AttrNameKey";
    }
}
