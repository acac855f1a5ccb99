/*
 * Declares insert, update, delete and query for SubmissionActivity records;
 * AddNewSubmissionActivity returns a string rather than a key, and delete takes the whole record.
 */
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ISubmissionActivityDBAccess
    {
        string AddNewSubmissionActivity(SubmissionActivity param);
        DataSet GetSubmissionActivity(long submissionKey);
        long? UpdateSubmissionActivity(SubmissionActivity param);
        long? DeleteSubmissionActivity(SubmissionActivity param);
    }
}
