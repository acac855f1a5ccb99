using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ectd_submissionactivity: the users editing a submission, one row a user, with
    /// the time of their last sign of activity.
    /// </summary>
    public class SubmissionActivityDBAccess : DBAccess, ISubmissionActivityDBAccess
    {
        public override string Name => "SUBMISSIONACTIVITY";

        /// <summary>
        /// Returns the user name of the row written; a user already listed on the submission gets
        /// the new time instead of a second row.
        /// </summary>
        public string AddNewSubmissionActivity(SubmissionActivity param)
        {
            DataTable table = QueryTable("AddNewSubmissionActivity",
                "INSERT INTO ectd_submissionactivity (submissionkey, username, lastactivitydate) VALUES (?, ?, ?) " +
                "ON CONFLICT (submissionkey, username) DO UPDATE SET lastactivitydate = EXCLUDED.lastactivitydate RETURNING username AS usernameoutput",
                "SubmissionActivity", param.SubmissionKey, param.UserName, param.LastActivityDate);
            return Convert.ToString(table.Rows[0][0]);
        }

        /// <summary>
        /// The submission's rows in the order the business reads them: key, user name, last
        /// activity, then the user's first and last name.
        /// </summary>
        public DataSet GetSubmissionActivity(long submissionKey)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(QueryTable("GetSubmissionActivity",
                "SELECT a.submissionkey, a.username, a.lastactivitydate, u.firstname, u.lastname FROM ectd_submissionactivity a " +
                "LEFT JOIN velvovo_usergroup u ON u.username = a.username AND u.type = 1 AND u.isdeleted = 0 WHERE a.submissionkey = ? ORDER BY a.username",
                "SubmissionActivity", submissionKey));
            return ds;
        }

        public long? UpdateSubmissionActivity(SubmissionActivity param)
        {
            return QueryTable("UpdateSubmissionActivity",
                "UPDATE ectd_submissionactivity SET lastactivitydate = ? WHERE submissionkey = ? AND username = ? RETURNING submissionkey",
                "SubmissionActivity", param.LastActivityDate, param.SubmissionKey, param.UserName).Rows.Count;
        }

        public long? DeleteSubmissionActivity(SubmissionActivity param)
        {
            return QueryTable("DeleteSubmissionActivity",
                "DELETE FROM ectd_submissionactivity WHERE submissionkey = ? AND username = ? RETURNING submissionkey",
                "SubmissionActivity", param.SubmissionKey, param.UserName).Rows.Count;
        }
    }
}
