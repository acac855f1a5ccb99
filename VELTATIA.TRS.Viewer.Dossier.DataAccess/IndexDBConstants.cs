/*
 * Gives viewer index table and column names as constant strings for building SQL.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Tables and columns of the viewer index.</summary>
    internal static class IndexDBConstants
    {
        /// <summary>
        /// These three table names have the same strings as in TableName and Tables, so a rename
        /// has to reach all three classes.
        /// </summary>
        public const string VWR_ARCHIVEDOSSIER_TABLE = "VWR_ArchiveDossier";
        public const string VWR_INDX_SUBMISSION_TABLE = "VWR_Indx_Submission";
        public const string VWR_INDX_METADATA_TABLE = "VWR_Indx_Metadata";
        /// <summary>
        /// DOSSIER_KEY and COL_SUBMISSION_DOSSIERKEY hold the same string, as do SUBMISSION_KEY and
        /// COL_SUBMISSION_SUBMISSIONKEY.
        /// </summary>
        public const string DOSSIER_KEY = "DossierKey";
        public const string SUBMISSION_KEY = "SubmissionKey";
        public const string COL_APPLICATION_NAME = "ApplicationName";
        /// <summary>
        /// The constant's name differs from its column string "ECTDConnectionKey".
        /// </summary>
        public const string COL_CONNECTION_KEY = "ECTDConnectionKey";
        public const string COL_METADATAVALUE = "Value";
        public const string COL_SUBMISSION_DESCRIPTION = "Description";
        public const string COL_SUBMISSION_DOSSIERKEY = "DossierKey";
        public const string COL_SUBMISSION_INACTIVE = "Inactive";
        public const string COL_SUBMISSION_INDEXOBJECTID = "IndexObjectId";
        public const string COL_SUBMISSION_LASTCACHEDDATE = "LastCachedDate";
        public const string COL_SUBMISSION_LASTMODIFIEDDATE = "LastModifiedDate";
        public const string COL_SUBMISSION_LASTUPDATETIME = "LastUpdateTime";
        public const string COL_SUBMISSION_REGIONALOBJECTID = "RegionalObjectId";
        public const string COL_SUBMISSION_SEQNO = "SequenceNumber";
        public const string COL_SUBMISSION_SUBMISSIONKEY = "SubmissionKey";
    }
}
