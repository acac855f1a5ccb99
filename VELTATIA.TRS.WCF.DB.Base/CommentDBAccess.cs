using System;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ectd_comment. Access types: 0 and 1 public, 2 assigned to a group, 3 assigned
    /// to a user, 4 private. A user sees the public comments, the ones written by or assigned to
    /// him, and, combined, those assigned to his groups (velvovo_objecttree). Deleted comments are
    /// marked, not removed.
    /// </summary>
    public class CommentDBAccess : DBAccess, ICommentDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string Columns = "ecC.*, ecS.sequencenumber, ecS.applicationkey, ecLN.xlinkhref";

        private const string Joins = " FROM ectd_comment ecC LEFT JOIN ectd_leafnode ecLN ON ecC.leafnodekey = ecLN.leafnodekey"
            + " LEFT JOIN ectd_submission ecS ON ecC.submissionkey = ecS.submissionkey";

        public override string Name => "COMMENT";

        /// <summary>
        /// The filter of the comments a user (or, isUser false, a group) may see; its markers take
        /// the key as often as GetVisibleParameters gives it.
        /// </summary>
        private static string VisibleFilter(bool isUser, bool isCombined)
        {
            if (!isUser)
                return "(ecC.accesstype = 2 AND ecC.assigneduserkey = ?)";
            string filter = "(COALESCE(ecC.accesstype, 0) IN (0, 1) OR ecC.userkey = ? OR (ecC.accesstype = 3 AND ecC.assigneduserkey = ?)";
            if (isCombined)
                filter += " OR (ecC.accesstype = 2 AND ecC.assigneduserkey IN (SELECT parentkey FROM velvovo_objecttree WHERE childkey = ?))";
            return filter + ")";
        }

        private static object[] VisibleParameters(long key, bool isUser, bool isCombined)
        {
            return Enumerable.Repeat((object)key, !isUser ? 1 : isCombined ? 3 : 2).ToArray();
        }

        private DataSet ToDataSet(string methodName, string sql, params object[] values)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, methodName))
            {
                try
                {
                    DataSet ds = new DataSet();
                    ds.Tables.Add(QueryTable(methodName, sql, "ectd_comment", values));
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(methodName + " threw exception", ex);
                    CustomErrorDetail error = new CustomErrorDetail(methodName + " threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        private object[] Values(EctdComment param, DateTime now)
        {
            return new object[] { param.LeafNodeKey, param.SubmissionKey, param.Subject, param.Note, param.AttachedFile, param.CommentStatus, param.CommentType,
                param.UserKey, param.AssignedUserKey, param.ParentKey, param.AccessType, param.IsDeleted ?? 0, param.CreationDate ?? now, now };
        }

        public long? AddNew(EctdComment param)
        {
            string sql = "INSERT INTO ectd_comment (leafnodekey, submissionkey, subject, note, attachedfile, commentstatus, commenttype, userkey, assigneduserkey, parentkey, accesstype, isdeleted, creationdate, updateddate)"
                + " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?) RETURNING commentkey AS commentkey";
            DataTable table = ToDataSet("AddNew", sql, Values(param, GetCurrentDateTime())).Tables[0];
            return Convert.ToInt64(table.Rows[0]["commentkey"]);
        }

        public EctdComment Find(long param)
        {
            DataTable table = ToDataSet("Find", "SELECT * FROM ectd_comment WHERE commentkey = ?", param).Tables[0];
            if (table.Rows.Count == 0)
                return null;
            DataRow row = table.Rows[0];
            Func<string, long?> key = column => row[column] == DBNull.Value ? null : Convert.ToInt64(row[column]);
            Func<string, DateTime?> date = column => row[column] == DBNull.Value ? null : Convert.ToDateTime(row[column]);
            return new EctdComment
            {
                CommentKey = param, LeafNodeKey = key("leafnodekey") ?? 0, SubmissionKey = key("submissionkey"),
                Subject = row["subject"] as string, Note = row["note"] as string, AttachedFile = row["attachedfile"] as string,
                CommentStatus = key("commentstatus"), CommentType = key("commenttype"), UserKey = key("userkey"), AssignedUserKey = key("assigneduserkey"),
                ParentKey = key("parentkey"), AccessType = key("accesstype"), IsDeleted = key("isdeleted"), CreationDate = date("creationdate"), UpdatedDate = date("updateddate")
            };
        }

        public long? Update(EctdComment param)
        {
            string sql = "UPDATE ectd_comment SET leafnodekey = ?, submissionkey = ?, subject = ?, note = ?, attachedfile = ?, commentstatus = ?, commenttype = ?, userkey = ?, assigneduserkey = ?,"
                + " parentkey = ?, accesstype = ?, isdeleted = ?, creationdate = ?, updateddate = ? WHERE commentkey = ? RETURNING commentkey AS commentkey";
            DataTable table = ToDataSet("Update", sql, Values(param, GetCurrentDateTime()).Concat(new object[] { param.CommentKey }).ToArray()).Tables[0];
            return table.Rows.Count == 0 ? null : param.CommentKey;
        }

        /// <summary>
        /// Marks the comment and its replies deleted.
        /// </summary>
        public long? Delete(long param)
        {
            DataTable table = ToDataSet("Delete", "UPDATE ectd_comment SET isdeleted = 1 WHERE commentkey = ? OR parentkey = ? RETURNING commentkey AS commentkey", param, param).Tables[0];
            return table.Rows.Count;
        }

        /// <summary>The comments of a leaf.</summary>
        public override DataSet Query1DataSet(object param0)
        {
            return ToDataSet("Query1DataSet", "SELECT " + Columns + Joins + " WHERE ecC.leafnodekey = ? AND ecC.isdeleted = 0 ORDER BY ecC.creationdate", Convert.ToInt64(param0));
        }

        /// <summary>The replies to a comment.</summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            return ToDataSet("Query2DataSet", "SELECT " + Columns + Joins + " WHERE ecC.parentkey = ? AND ecC.isdeleted = 0 ORDER BY ecC.creationdate", Convert.ToInt64(param0));
        }

        /// <summary>The comments a user or group sees (userKey, isUser, isCombined).</summary>
        public override DataSet Execute3DataSet(object param0, object param1, object param2)
        {
            return Query4DataSet(param0, param1, param2, false);
        }

        /// <summary>The comments a user or group sees, deleted ones or the others (userKey, isUser, isCombined, isDeleted).</summary>
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            bool isUser = Convert.ToBoolean(param1), isCombined = Convert.ToBoolean(param2);
            object[] values = VisibleParameters(Convert.ToInt64(param0), isUser, isCombined).Concat(new object[] { Convert.ToBoolean(param3) ? 1L : 0L }).ToArray();
            return ToDataSet("Query4DataSet", "SELECT " + Columns + Joins + " WHERE " + VisibleFilter(isUser, isCombined) + " AND ecC.isdeleted = ? ORDER BY ecC.creationdate", values);
        }

        /// <summary>The comments of an application a user or group sees (userKey, isUser, isCombined, applicationKey).</summary>
        public override DataSet Execute4DataSet(object param0, object param1, object param2, object param3)
        {
            bool isUser = Convert.ToBoolean(param1), isCombined = Convert.ToBoolean(param2);
            object[] values = VisibleParameters(Convert.ToInt64(param0), isUser, isCombined).Concat(new object[] { Convert.ToInt64(param3) }).ToArray();
            return ToDataSet("Execute4DataSet", "SELECT " + Columns + Joins + " WHERE " + VisibleFilter(isUser, isCombined) + " AND ecS.applicationkey = ? AND ecC.isdeleted = 0 ORDER BY ecC.creationdate", values);
        }

        /// <summary>The comments of a submission a user or group sees (userKey, isUser, isCombined, submissionKey, ...).</summary>
        public override DataSet Query5DataSet(object param0, object param1, object param2, object param3, object param4)
        {
            bool isUser = Convert.ToBoolean(param1), isCombined = Convert.ToBoolean(param2);
            object[] values = VisibleParameters(Convert.ToInt64(param0), isUser, isCombined).Concat(new object[] { Convert.ToInt64(param3) }).ToArray();
            return ToDataSet("Query5DataSet", "SELECT " + Columns + Joins + " WHERE " + VisibleFilter(isUser, isCombined) + " AND ecC.submissionkey = ? AND ecC.isdeleted = 0 ORDER BY ecC.creationdate", values);
        }

        /// <summary>Every comment of an application.</summary>
        public override DataSet Execute1DataSet(object param0)
        {
            return ToDataSet("Execute1DataSet", "SELECT " + Columns + Joins + " WHERE ecS.applicationkey = ? AND ecC.isdeleted = 0 ORDER BY ecC.creationdate", Convert.ToInt64(param0));
        }

        /// <summary>
        /// The comments of an application's leaves, with those of the primary submissions its
        /// us-admin-primary node groups name.
        /// </summary>
        public DataSet GetAllCommentsIncludePrimarybyApplication(long applicationId)
        {
            string sql = "SELECT DISTINCT ecC.* FROM ectd_comment ecC INNER JOIN ectd_leafnode ecLN ON ecC.leafnodekey = ecLN.leafnodekey AND ecLN.isdeleted = 0"
                + " INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.isdeleted = 0"
                + " WHERE ecS.applicationkey = ? OR CAST(ecS.submissionkey AS varchar) IN (SELECT nonPriM.metadatavalue FROM ectd_nodegroup nonPriNG"
                + " INNER JOIN ectd_submission nonPriS ON nonPriNG.submissionkey = nonPriS.submissionkey INNER JOIN ectd_metadata nonPriM ON nonPriNG.nodegroupkey = nonPriM.nodegroupkey"
                + " INNER JOIN ectd_template ecT ON nonPriNG.templatekey = ecT.templatekey WHERE ecT.templatename = 'us-admin-primary' AND nonPriS.applicationkey = ?"
                + " AND nonPriNG.isdeleted = 0 AND nonPriS.isdeleted = 0 AND nonPriM.metadataname = 'Primary Submission Key')";
            return ToDataSet("GetAllCommentsIncludePrimarybyApplication", sql, applicationId, applicationId);
        }

        /// <summary>The comments of an application's leaves under the node groups of a parent template node.</summary>
        public override DataSet Execute2DataSet(object param0, object param1)
        {
            return ByTemplate("Execute2DataSet", "parenttemplatenodeid", Convert.ToInt64(param0), Convert.ToString(param1));
        }

        /// <summary>The comments of an application's leaves under the node groups of a template node.</summary>
        public DataSet GetCommentsbyTemplate(long applicationId, string templateNodeId)
        {
            return ByTemplate("GetCommentsbyTemplate", "templatenodeid", applicationId, templateNodeId);
        }

        private DataSet ByTemplate(string methodName, string templateColumn, long applicationId, string templateNodeId)
        {
            string sql = "SELECT DISTINCT ecC.* FROM ectd_comment ecC INNER JOIN ectd_leafnode ecLN ON ecC.leafnodekey = ecLN.leafnodekey AND ecLN.isdeleted = 0"
                + " INNER JOIN ectd_submission ecS ON ecLN.submissionkey = ecS.submissionkey AND ecS.isdeleted = 0"
                + " INNER JOIN ectd_foldernode ecFN ON ecLN.foldernodekey = ecFN.foldernodekey AND ecFN.isdeleted = 0"
                + " INNER JOIN ectd_nodegroup ecNG ON ecFN.nodegroupkey = ecNG.nodegroupkey AND ecNG.isdeleted = 0"
                + " INNER JOIN ectd_template ecT ON ecNG.templatekey = ecT.templatekey"
                + " WHERE ecS.applicationkey = ? AND ecT." + templateColumn + " = ?";
            return ToDataSet(methodName, sql, applicationId, templateNodeId);
        }

        /// <summary>
        /// The comment tracking report: the comments of an application's sequence written by a user,
        /// of a type and status (a key of 0 or less is any).
        /// </summary>
        public override DataTable Query5DataTable(object param0, object param1, object param2, object param3, object param4)
        {
            string sql = "SELECT ecA.applicationname AS Application, ecS.sequencenumber AS Sequence, ecLN.xlinkhref AS Document, ecC.subject AS Subject, ecC.note AS Note,"
                + " typ.statusname AS CommentType, sta.statusname AS CommentStatus, u.username AS Author, ecC.creationdate AS CreationDate, ecC.updateddate AS UpdatedDate"
                + Joins + " INNER JOIN ectd_application ecA ON ecS.applicationkey = ecA.applicationkey"
                + " LEFT JOIN velvovo_customstatus typ ON ecC.commenttype = typ.customstatuskey LEFT JOIN velvovo_customstatus sta ON ecC.commentstatus = sta.customstatuskey"
                + " LEFT JOIN velvovo_usergroup u ON ecC.userkey = u.userkey"
                + " WHERE ecC.isdeleted = 0 AND ecA.applicationname = ? AND CAST(ecS.sequencenumber AS varchar) = ? AND (? <= 0 OR ecC.commenttype = ?) AND (? <= 0 OR ecC.commentstatus = ?) AND u.username = ?";
            long type = Convert.ToInt64(param2), status = Convert.ToInt64(param3);
            string sequence = Convert.ToString(param1);
            return ToDataSet("Query5DataTable", sql, Convert.ToString(param0), long.TryParse(sequence, out long number) ? number.ToString() : sequence, type, type, status, status, Convert.ToString(param4)).Tables[0];
        }

        /// <summary>Takes back the deletion mark of a comment; the number of rows changed.</summary>
        public override int Execute1Int32(object param0)
        {
            return ToDataSet("Execute1Int32", "UPDATE ectd_comment SET isdeleted = 0 WHERE commentkey = ? RETURNING commentkey AS commentkey", Convert.ToInt64(param0)).Tables[0].Rows.Count;
        }
    }
}
