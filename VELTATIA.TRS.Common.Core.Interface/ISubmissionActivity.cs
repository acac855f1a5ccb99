/*
 * Declares a record of a user's activity on a submission, keyed by submission key and user name
 * with a last activity date. It has calls to add, read, update and delete such records.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Data;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ISubmissionActivity : INamedObject, IIdObject, IDisposable, IWCFObject<VELTATIA.TRS.Common.Data.Domain.SubmissionActivity>
	{
        Int64 SubmissionKey { get; set; }

        String UserName { get; set; }

        DateTime LastActivityDate { get; set; }

        String DisplayedName { get; set; }

        String AddNewSubmissionActivity(Int64 submissionKey, String userName);

        DataSet GetSubmissionActivity(Int64 submissionKey);

        /// <summary>
        /// Update and delete return a nullable Int64, so callers must handle null; add returns a
        /// String.
        /// </summary>
        Int64? UpdateSubmissionActivity(Int64 submissionKey, String userName);

        Int64? DeleteSubmissionActivity(Int64 submissionkey, string userName);
    }
}
