/*
 * Provides data access for review records in the velvovo_myreview table, and for review lookups
 * across related tables, on top of the DBAccess base class. Each public data method writes a debug
 * line, starts a timer and calls the base helper TrsGenericConnectCommand1Param. The helper
 * receives a label, a command type, SQL text or a stored procedure name, a callback delegate and
 * one argument; the callback binds parameters on the command it is given and runs it. Callbacks
 * log failures and rethrow them unchanged, while the public methods turn them into a plain
 * Exception carrying a CustomErrorDetail message. The widget query chooses its SQL by database
 * provider.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using System.Data;
using System.Data.Common;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Data.OleDb;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// DBAccess for VelvovoMyreview
    /// </summary>
    public class MyReviewDBAccess : DBAccess, IMyReviewDBAccess
    {
        /// <summary>
        /// Logger named after the declaring type and shared by all instances; every debug and error
        /// call checks the level first.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get
            {
                // Fixed identifier exposed through the base class's Name member for this accessor.
                return "MYREVIEW";
            }
        }

        #region "Callback Delegates"

        /// <summary>
        /// Callback for AddNew: receives the command prepared for spVELVOVOMyReviewInsert, binds
        /// the review fields and returns the key the procedure writes to the output parameter.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand cmd, VelvovoMyreview param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // With OLE DB, parameters bind by position, not by name. The output key is
                    // added first, so the order here must match the parameter order of
                    // spVELVOVOMyReviewInsert.
                    IDbDataParameter reviewKey = cmd.Parameters.Add("ReviewKey", OleDbType.BigInt, 0, "ReviewKey");
                    // Marked as output so the key generated by the procedure can be read back once
                    // the command has run.
                    reviewKey.Direction = ParameterDirection.Output;

                    cmd.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;
                    cmd.Parameters.Add("NodeKey", OleDbType.BigInt, 0, "NodeKey").Value = param.NodeKey;
                    cmd.Parameters.Add("ProductKey", OleDbType.BigInt, 0, "ProductKey").Value = param.ProductKey;
                    cmd.Parameters.Add("FromUser", OleDbType.BigInt, 0, "FromUser").Value = param.Fromuser;
                    cmd.Parameters.Add("Comments", OleDbType.VarChar, 200, "Comments").Value = param.Comments;

                    cmd.ExecuteNonQuery();
                    // The output value is only filled after ExecuteNonQuery returns; it is cast to
                    // the nullable key type that AddNew passes back.
                    return (Int64?)reviewKey.Value;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace, so the public wrapper logs and
                    // converts the same exception.
                    throw;
                }
            }
        }

        /// <summary>
        /// Callback for Update: binds values for the four ? placeholders of the update statement
        /// and returns the affected row count from ExecuteNonQuery, widened to Int64?; a result of
        /// 0 means no row had the given ReviewKey.
        /// </summary>
        protected Int64? UpdateDelegate(ITrsDbCommand cmd, VelvovoMyreview param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;
                    cmd.Parameters.Add("NodeKey", OleDbType.BigInt, 0, "NodeKey").Value = param.NodeKey;
                    cmd.Parameters.Add("ProductKey", OleDbType.BigInt, 0, "ProductKey").Value = param.ProductKey;

                    // ReviewKey is added last because it fills the fourth placeholder, in the
                    // WHERE clause. Adding it before the other three would bind its value to
                    // userkey and shift every later value by one position.
                    cmd.Parameters.Add("ReviewKey", OleDbType.BigInt, 0, "ReviewKey").Value = param.ReviewKey;
                    Int64? result = cmd.ExecuteNonQuery();
                    return result;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Callback for Delete: binds the key to the single placeholder and returns the number of
        /// rows removed, which is 0 when no row matched.
        /// </summary>
        protected Int64? DeleteDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("ReviewKey", OleDbType.BigInt, 0, "ReviewKey").Value = param;
                    Int64? result = cmd.ExecuteNonQuery();
                    return result;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Callback for Find: runs the select and maps at most one row into a VelvovoMyreview,
        /// returning null when the key matches no row.
        /// </summary>
        protected VelvovoMyreview FindDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("ReviewKey", OleDbType.BigInt, 0, "ReviewKey").Value = param;
                    VelvovoMyreview result = null;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            VelvovoMyreview entity = new VelvovoMyreview();
                            // Each key column is read through ToString and Int64.Parse, so these
                            // columns must hold values. A DBNull becomes an empty string and Parse
                            // throws FormatException.
                            entity.ReviewKey = Int64.Parse((reader)["ReviewKey"].ToString());
                            entity.UserKey = Int64.Parse((reader)["UserKey"].ToString());
                            entity.NodeKey = Int64.Parse((reader)["NodeKey"].ToString());
                            entity.ProductKey = Int64.Parse((reader)["ProductKey"].ToString());
                            // A null FromUser maps to a null Int64?, while a null Comments becomes
                            // an empty string.
                            entity.Fromuser = (reader)["FromUser"] != DBNull.Value ? Int64.Parse((reader)["FromUser"].ToString()) : (Int64?)null;
                            entity.Comments = (reader)["Comments"] == DBNull.Value ? "" : (reader)["Comments"].ToString();
                            result = entity;
                            // Stops after the first row, so any further rows with the same key are
                            // ignored.
                            break;
                        }
                    }
                    return result;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        #endregion
        #region IMyReviewDBAccess Members

        /// <summary>
        /// Inserts a review through the stored procedure and returns the new key produced by
        /// AddNewDelegate.
        /// </summary>
        public Int64? AddNew(VelvovoMyreview param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Int64?, VelvovoMyreview>("AddNew", CommandType.StoredProcedure, "spVELVOVOMyReviewInsert", new TrsGenericDelegate1Param<Int64?, VelvovoMyreview>(AddNewDelegate), param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // Callers receive a new plain Exception whose message is
                    // CustomErrorDetail.ErrorString. The caught exception is not attached as
                    // InnerException, so its type and stack trace appear only in the log.
                    CustomErrorDetail exceptionDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(exceptionDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes one review by key using inline SQL and returns the affected row count from
        /// DeleteDelegate.
        /// </summary>
        public Int64? Delete(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    string sql = "delete from velvovo_myreview where reviewkey = ?";
                    return TrsGenericConnectCommand1Param<Int64?, Int64>("Delete", CommandType.Text, sql, new TrsGenericDelegate1Param<Int64?, Int64>(DeleteDelegate), param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail exceptionDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(exceptionDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Looks up one review by key and returns null when it is absent.
        /// </summary>
        public VelvovoMyreview Find(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    string sql = "Select * From velvovo_myreview Where reviewkey = ?";
                    return TrsGenericConnectCommand1Param<VelvovoMyreview, Int64>("Find", CommandType.Text, sql, new TrsGenericDelegate1Param<VelvovoMyreview, Int64>(FindDelegate), param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail exceptionDetail = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(exceptionDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Updates the user, node and product of a review identified by its key; FromUser and
        /// Comments are not written by this statement.
        /// </summary>
        public Int64? Update(VelvovoMyreview param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // The placeholder order here must match the order in which UpdateDelegate adds
                    // its parameters: userkey, nodekey, productkey, then reviewkey.
                    string sql = "update velvovo_myreview set userkey = ?, nodekey = ?, productkey = ? where reviewkey = ?";
                    return TrsGenericConnectCommand1Param<Int64?, VelvovoMyreview>("Update", CommandType.Text, sql, new TrsGenericDelegate1Param<Int64?, VelvovoMyreview>(UpdateDelegate), param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail exceptionDetail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(exceptionDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the user's reviews with productkey 1 in a DataSet named dsEctdReviews, which
        /// holds one table named tbEctdReviews.
        /// </summary>
        public DataSet GetEctdReviews(Int64 userId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetEctdReviews");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdReviews"))
            {
                try
                {
                    DataSet dsEctdReviews = new DataSet("dsEctdReviews");
                    // The joins walk from the review's node to its leaf node, then folder node,
                    // node group, submission and application. They also go from the leaf node's
                    // rendition to its version and document, so a review missing any link gets no
                    // row. The user id is written into the text rather than bound; for example,
                    // userId 42 gives r.userkey = 42.
                    string sql = "select r.REVIEWKEY,r.USERKEY,r.NODEKEY,r.PRODUCTKEY,r.FROMUSER,r.COMMENTS, ectd_application.applicationname, ectd_submission.sequencenumber, ectd_leafnode.*,velvovo_dmsrendition.*,velvovo_dmsversion.*,velvovo_dmsdocument.* "
                    + "from velvovo_myreview r,ectd_leafnode,ectd_foldernode,ectd_nodegroup,ectd_submission,ectd_application,velvovo_dmsrendition,velvovo_dmsversion,velvovo_dmsdocument where "
                    + "r.nodekey = ectd_leafnode.leafnodekey and ectd_leafnode.foldernodekey = ectd_foldernode.foldernodekey and ectd_foldernode.nodegroupkey = ectd_nodegroup.nodegroupkey "
                    + "and ectd_nodegroup.submissionkey = ectd_submission.submissionkey and ectd_application.applicationkey = ectd_submission.applicationkey and "
                    + "velvovo_dmsrendition.DmsRenditionKey = ectd_leafnode.DmsRenditionKey and velvovo_dmsrendition.dmsversionkey = velvovo_dmsversion.dmsversionkey and "
                    + "velvovo_dmsdocument.dmsdocumentkey = velvovo_dmsversion.dmsdocumentkey "
                    + string.Format("and r.userkey = {0} and r.productkey = 1 and r.nodekey = ectd_leafnode.leafnodekey and ectd_leafnode.submissionkey = ectd_submission.submissionkey", userId);
                    // The string argument is the table name handed to QueryTableDelegate, not a
                    // query parameter; the SQL has no placeholders.
                    DataTable dtEctdReviews = TrsGenericConnectCommand1Param<DataTable, string>("GetEctdReviews", CommandType.Text, sql, new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate), "tbEctdReviews");
                    dsEctdReviews.Tables.Add(dtEctdReviews);
                    return dsEctdReviews;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetEctdReviews threw exception: ", ex);
                    CustomErrorDetail exceptionDetail = new CustomErrorDetail("GetEctdReviews threw exception", ex.Message);
                    throw new Exception(exceptionDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the user's reviews with productkey 2 in a DataSet named dsPubReviews, which
        /// holds one table named tbPubReviews.
        /// </summary>
        public DataSet GetPubReviews(Int64 userId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetPubReviews");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPubReviews"))
            {
                try
                {
                    DataSet dsPubReviews = new DataSet("dsPubReviews");
                    // Publication and volume are comma joins, while node and document are inner
                    // joins. The join on ipub_document keeps only reviews whose node references an
                    // existing document. The node's publication and volume keys must also match
                    // rows in those tables.
                    string sql = "select velvovo_myreview.REVIEWKEY,velvovo_myreview.USERKEY,velvovo_myreview.NODEKEY,velvovo_myreview.PRODUCTKEY,velvovo_myreview.FROMUSER,velvovo_myreview.COMMENTS, ipub_publication.publicationname, ipub_volume.volumename, ipub_node.* "
                    + "from ipub_publication, ipub_volume, velvovo_myreview inner join ipub_node on velvovo_myreview.nodekey = ipub_node.nodekey inner join ipub_document on "
                    + "ipub_node.referenceobjectkey = ipub_document.documentkey "
                    + string.Format("where velvovo_myreview.userkey = {0} and velvovo_myreview.productkey = 2 and velvovo_myreview.nodekey=ipub_node.nodekey ", userId)
                    + "and ipub_node.PUBLICATIONKEY = ipub_publication.PUBLICATIONKEY and ipub_node.volumekey = ipub_volume.VOLUMEKEY";
                    DataTable dtPubReviews = TrsGenericConnectCommand1Param<DataTable, string>("GetPubReviews", CommandType.Text, sql, new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate), "tbPubReviews");
                    dsPubReviews.Tables.Add(dtPubReviews);
                    return dsPubReviews;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPubReviews threw exception: ", ex);
                    CustomErrorDetail exceptionDetail = new CustomErrorDetail("GetPubReviews threw exception", ex.Message);
                    throw new Exception(exceptionDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// GetWidgetMyReviewData
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable GetWidgetMyReviewData(Int64 userId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetWidgetMyReviewData");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetTimeProcessJobQueueWidgetByJobType"))
            {
                try
                {
                    // The stored procedure name is passed for every provider, but
                    // GetWidgetMyReviewDelegate decides whether that command is actually run.
                    return TrsGenericConnectCommand1Param<DataTable, Int64>("GetWidgetMyReviewData", CommandType.StoredProcedure, "spVELVOVOGetMyReviewWidgetData", new TrsGenericDelegate1Param<DataTable, Int64>(GetWidgetMyReviewDelegate), userId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetWidgetMyReviewData threw exception: ", ex);
                    CustomErrorDetail exceptionDetail = new CustomErrorDetail("GetWidgetMyReviewData threw exception", ex.Message);
                    throw new Exception(exceptionDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Builds the widget table of comments assigned to the user, or to any parent in
        /// VELVOVO_ObjectTree (parenttype 2, childtype 1) whose child is the user. Comments that
        /// are deleted, or whose status is the custom status [Closed] of type Comment Status, are
        /// left out, and the rest are sorted newest first.
        /// </summary>
        private DataTable GetWidgetMyReviewDelegate(ITrsDbCommand cmd, Int64 userId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetWidgetMyReviewDelegate"))
            {
                try
                {
                    // On the PostgreSQL and Oracle paths, the query result is added to this
                    // DataSet and then returned as its first table.
                    DataSet dsGeneriData = new DataSet();
                    // PostgreSQL and Oracle run inline SQL through TrsGenericConnectCommand1Param
                    // and do not execute cmd. Only other providers run the
                    // spVELVOVOGetMyReviewWidgetData command passed in.
                    DbProvider provider = GetDbProvider();
                    if (provider == DbProvider.POSTGRE_SQL)
                    {
                        // The Documment column joins the leaf title, the application name, a
                        // literal /000 and the sequence number. For title Cover, application A1
                        // and sequence 5 it reads Cover (A1/0005), but sequence 12 gives A1/00012
                        // because the prefix is not padded. LOWER makes the status match ignore
                        // case, NULLS FIRST puts comments with no creation date at the top, and
                        // userId fills both {0} and {1}.
                        string sql = string.Format(@"SELECT
                            comm.commentkey, comm.subject, leaf.title || ' (' || app.applicationname || '/000' || CAST (sub.sequencenumber AS VARCHAR(4)) || ')' AS documment, comm.assigneduserkey, comm.commentstatus, comm.creationdate, app.applicationkey, app.applicationname, sub.sequencenumber, comm.submissionkey
                            FROM ectd_comment AS comm
                            JOIN ectd_leafnode AS leaf
                                ON leaf.leafnodekey = comm.leafnodekey
                            JOIN ectd_foldernode AS folder
                                ON folder.foldernodekey = leaf.foldernodekey
                            JOIN ectd_nodegroup AS grp
                                ON grp.nodegroupkey = folder.nodegroupkey
                            JOIN ectd_submission AS sub
                                ON sub.submissionkey = grp.submissionkey AND leaf.submissionkey = sub.submissionkey
                            JOIN ectd_application AS app
                                ON app.applicationkey = sub.applicationkey
                            WHERE (comm.assigneduserkey = {0} or comm.assigneduserkey in (select parentkey from VELVOVO_ObjectTree where childkey = {1} and parenttype = 2 and childtype = 1)) AND comm.isdeleted <> 1 AND comm.commentstatus NOT IN (SELECT
                                customstatuskey
                                FROM velvovo_customstatus
                                WHERE LOWER(statusname) = LOWER('[Closed]') AND LOWER(statustype) = LOWER('Comment Status'))
                            ORDER BY comm.creationdate DESC NULLS FIRST;", userId, userId);
                        // Runs the inline SQL as its own command through the base helper, with
                        // table name tblMyReview; cmd is not used on this path.
                        dsGeneriData.Tables.Add(
                            TrsGenericConnectCommand1Param<DataTable, string>(
                                "Query",
                                CommandType.Text,
                                sql,
                                new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate), "tblMyReview"
                    ));

                        if (dsGeneriData.Tables.Count > 0)
                        {
                            return dsGeneriData.Tables[0];
                        }
                        else
                        {
                            return new DataTable();
                        }
                    }
                    if (provider == DbProvider.ORACLE)
                    {
                        // Uses the same filter and columns as the PostgreSQL query, with the user
                        // id interpolated in two places. Status name and type are compared
                        // exactly, without LOWER, and the sequence is cast to VARCHAR2(10).
                        // Oracle's DESC order also places null creation dates first.
                        string sql = $@"SELECT  comm.CommentKey, comm.Subject, 
										leaf.Title || ' (' ||	app.ApplicationName || '/000' || CAST(sub.SequenceNumber AS  VARCHAR2(10)) || ')' AS Documment, 
										comm.AssignedUserKey, comm.CommentStatus, comm.CreationDate, app.ApplicationKey, 
			                            app.ApplicationName,sub.SequenceNumber, comm.SubmissionKey
									FROM ECTD_COMMENT comm JOIN ECTD_LEAFNODE leaf ON leaf.LeafNodeKey = comm.LeafNodeKey
														JOIN ECTD_FOLDERNODE folder ON folder.FolderNodeKey = leaf.FolderNodeKey
														JOIN ECTD_NODEGROUP grp ON grp.NodeGroupKey = folder.NodeGroupKey 
														JOIN ECTD_SUBMISSION sub ON sub.SubmissionKey = grp.SubmissionKey AND leaf.SubmissionKey = sub.SubmissionKey
														JOIN ECTD_APPLICATION app ON app.ApplicationKey = sub.ApplicationKey
									WHERE (comm.AssignedUserKey = {userId}OR  comm.AssignedUserKey in (select parentkey from VELVOVO_ObjectTree where childkey = {userId} and parenttype = 2 and childtype = 1)) AND comm.IsDeleted <> 1 
                                            AND comm.CommentStatus NOT IN (SELECT CustomStatusKey
                                                                            FROM VELVOVO_CUSTOMSTATUS
                                                                            WHERE StatusName = '[Closed]' AND StatusType = 'Comment Status') 
                                    ORDER BY comm.CreationDate DESC";
                        dsGeneriData.Tables.Add(
                            TrsGenericConnectCommand1Param<DataTable, string>(
                                "Query",
                                CommandType.Text,
                                sql,
                                new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate), "tblMyReview"
                    ));

                        if (dsGeneriData.Tables.Count > 0)
                        {
                            return dsGeneriData.Tables[0];
                        }
                        else
                        {
                            return new DataTable();
                        }
                    }
                    // Any other provider runs the stored procedure passed in, with the user id
                    // bound as a Numeric value and as its only parameter.
                    cmd.Parameters.Add("@userId", OleDbType.Numeric, 0, "userId").Value = userId;
                    // Reuses QueryTableDelegate on the same command, so the result table is again
                    // named tblMyReview, as on the inline paths.
                    return QueryTableDelegate(cmd, "tblMyReview");
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        #endregion
    }
}
