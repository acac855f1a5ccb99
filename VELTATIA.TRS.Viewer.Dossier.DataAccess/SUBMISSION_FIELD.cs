/*
 * Gives six column names of the submission table. Each string equals a COL_SUBMISSION_ or COL_
 * constant of IndexDBConstants.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Columns of VWR_Indx_Submission.</summary>
    internal static class SUBMISSION_FIELD
    {
        public const string ApplicationName = "ApplicationName";
        public const string DossierKey = "DossierKey";
        public const string IndexObjectId = "IndexObjectId";
        public const string LastCachedDate = "LastCachedDate";
        public const string LastModifiedDate = "LastModifiedDate";
        public const string SubmissionKey = "SubmissionKey";
    }
}
