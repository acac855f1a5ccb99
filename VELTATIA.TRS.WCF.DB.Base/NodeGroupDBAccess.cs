/*
 * Reads and writes rows of the ectd_nodegroup table. Each public method builds either a
 * stored-procedure name or a SQL text, then passes it to the inherited TrsGenericConnectCommand
 * helpers along with one of the protected delegates here or the inherited QueryTableDelegate. The
 * delegate gets the prepared command, adds OLE DB parameters in positional order, executes it and
 * maps the result. Single lookups return an EctdNodegroup, a key or a count, while list queries
 * return a DataSet holding one DataTable and keep only rows whose node group and submission have
 * isdeleted = 0. The public query and update methods log failures and rethrow them as a plain
 * Exception carrying a CustomErrorDetail message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using log4net;

using System.Data.OleDb;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;


namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Implements INodeGroupDBAccess on top of DBAccess, which supplies the connect-command
    /// helpers, QueryTableDelegate, GetDbProvider and GetCurrentDateTime used below.
    /// </summary>
    public class NodeGroupDBAccess : DBAccess, INodeGroupDBAccess
    {
        /// <summary>
        /// One static logger is shared by all instances and named after this type. The
        /// IsDebugEnabled and IsErrorEnabled checks below skip the logging calls when that level is
        /// off.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region IDatabaseAccess Members
        /// <summary>
        /// Overrides the base Name with the fixed text "NODEGROUP".
        /// </summary>
        public override string Name
        {
            get { return "NODEGROUP"; }
        }

        #endregion

        #region Delegates
        /// <summary>
        /// Inserts a node group through the procedure that AddNew names (spNodeGroupInsert) and
        /// returns the new key. Binding is positional, so the output key is added first and must
        /// line up with the procedure's first parameter. It is followed by submission key, template
        /// key, parent key, parent template node id and sort order.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand cmd, EctdNodegroup param)
        {
            // The LogTimer is disposed when the using block ends, on success or on exception, so
            // each timing covers the full body including the rethrow path.
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {

                    // Parameters: apply with positional order rather than matching by name
                    IDbDataParameter outputNodeGroupKeyParam = cmd.Parameters.Add("NodeGroupKey", OleDbType.BigInt, 0, "NodeGroupKey");
                    // Marked as output so the procedure can write the new key into it. Its Value
                    // is read only after ExecuteNonQuery has run.
                    outputNodeGroupKeyParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    cmd.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey").Value = param.TemplateKey;
                    cmd.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = param.ParentKey;
                    cmd.Parameters.Add("ParentTemplateNodeID", OleDbType.VarWChar, 100, "ParentTemplateNodeID").Value = param.ParentTemplateNodeId;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;
                    // Execute
                    cmd.ExecuteNonQuery();

                    // the new key comes back in the output parameter. No need to use Reader
                    return ((long?)outputNodeGroupKeyParam.Value);

                }
                catch (Exception e)
                {
                    // A bare throw keeps the original stack trace. The public method that started
                    // the helper can log the same failure again before wrapping it.
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the fields of param to the six ? placeholders of the update text built in Update.
        /// It returns the affected row count from ExecuteNonQuery, widened to long?. NodeGroupKey
        /// is added last because its placeholder sits in the where clause, after the five set
        /// placeholders.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand cmd, EctdNodegroup param)
        {
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {

                    // Parameters: apply with positional order rather than matching by name
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    cmd.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey").Value = param.TemplateKey;
                    cmd.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = param.ParentKey;
                    cmd.Parameters.Add("ParentTemplateNodeID", OleDbType.VarWChar, 200, "ParentTemplateNodeID").Value = param.ParentTemplateNodeId;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;
                    cmd.Parameters.Add("NodeGroupKey", OleDbType.BigInt, 0, "NodeGroupKey").Value = param.NodeGroupKey;

                    // Execute
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fills the two placeholders of the ectd_metadata update issued by Delete: the timestamp
        /// from the inherited GetCurrentDateTime first, the node group key second. The returned
        /// count is the number of metadata rows stamped, which is zero when the group has no
        /// metadata rows.
        /// </summary>
        protected long? UpdateRelevantMetadataDelegate(ITrsDbCommand cmd, long nodeGroupKey)
        {
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    // Parameters: apply with positional order rather than matching by name
                    cmd.Parameters.Add("lastupdate", OleDbType.Date, 0, "lastupdate").Value = GetCurrentDateTime();
                    cmd.Parameters.Add("NodeGroupKey", OleDbType.BigInt, 0, "NodeGroupKey").Value = nodeGroupKey;
                   
                    // Execute
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateRelevantMetadataDelegate threw exception: ", e);
                    throw;
                }
            }
        }

       /// <summary>
       /// Sends the key as the single parameter of spNodeGroupDelete and returns the
       /// ExecuteNonQuery count.
       /// </summary>
       protected long? DeleteDelegate(ITrsDbCommand cmd, long nodeGroupKey)
        {
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    // Parameters
                    cmd.Parameters.Add("NodeGroupKey", OleDbType.BigInt, 0, "NodeGroupKey").Value = nodeGroupKey;

                    // Execute
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", e);
                    throw;
                }
            }

        }

        /// <summary>
        /// Sends node group, submission and template keys to spNodeGroupGetIndex in that order. The
        /// returned scalar is turned into an int through its string form, so a value that does not
        /// read as a whole number in int range raises FormatException or OverflowException, which
        /// is logged and rethrown.
        /// </summary>
        protected int QueryDelegate(ITrsDbCommand cmd, EctdNodegroup param)
        {
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    // Parameters: apply with positional order rather than matching by name
                    cmd.Parameters.Add("NodeGroupKey", OleDbType.BigInt, 0, "NodeGroupKey").Value = param.NodeGroupKey;
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    cmd.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey").Value = param.TemplateKey;
                
                    // Execute
                    return int.Parse(cmd.ExecuteScalar().ToString());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Maps at most one row into an EctdNodegroup. If the reader yields no row, aNode stays
        /// null, so Find hands back null for an unknown key.
        /// </summary>
        protected EctdNodegroup FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {

                

                    EctdNodegroup aNode = null;

                    IDataReader rdr = null;

                    // Execute
                    using (rdr = cmd.ExecuteReader())
                    {
                        // The break at the end of the body means only the first row is mapped. Any
                        // further rows are left unread and dropped when the reader closes.
                        while (rdr.Read())
                        {
                            aNode = new EctdNodegroup();
                            // NodeGroupKey, SubmissionKey and TemplateKey are parsed with no
                            // DBNull check. DBNull turns into an empty string, so a null in any of
                            // them makes long.Parse throw FormatException. The nullable columns
                            // below map DBNull to null instead.
                            aNode.NodeGroupKey = long.Parse(rdr["NodeGroupKey"].ToString());
                            aNode.SubmissionKey = long.Parse(rdr["SubmissionKey"].ToString());
                            aNode.TemplateKey = long.Parse(rdr["TemplateKey"].ToString());
                            aNode.ParentKey = (rdr["ParentKey"] != DBNull.Value) ? long.Parse(rdr["ParentKey"].ToString()) : (long?)null;
                            // DBNull.ToString() gives an empty string, so a null
                            // ParentTemplateNodeID arrives as "" rather than null.
                            aNode.ParentTemplateNodeId = rdr["ParentTemplateNodeID"].ToString();
                            aNode.SortOrder = (rdr["SortOrder"] != DBNull.Value) ? double.Parse(rdr["SortOrder"].ToString()) : (double?)null;

                            // IsDeleted is read as int? so that a null column stays null instead
                            // of failing int.Parse.
                            aNode.IsDeleted = (rdr["IsDeleted"] != DBNull.Value) ? int.Parse(rdr["IsDeleted"].ToString()) : (int?)null;
                            break;
                        }
                        rdr.Close();
                    }

                    return aNode;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", e);
                    throw;
                }
            }

        }



        #endregion


        #region INodeDBAccess Members

        /// <summary>
        /// Looks up one node group by key. The text has no isdeleted test, so soft-deleted rows are
        /// found too. The result is null when no row matches.
        /// </summary>
        public EctdNodegroup Find(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // The key is a long, so the formatted text holds only its number. For example,
                    // 57 gives "select * from ectd_nodegroup where NodeGroupKey=57 ".
                    string command = string.Format("select * from ectd_nodegroup where NodeGroupKey={0} ", param);

                    return TrsGenericConnectCommand<EctdNodegroup>("Find a NodeGroup by Key", CommandType.Text, command, this.FindDelegate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", e);
                    // Callers get a new Exception whose message is the ErrorString of a
                    // CustomErrorDetail built from a fixed label and the original message. The
                    // original exception is not attached as an inner exception, so its stack trace
                    // survives only in the error log. The other public methods below wrap errors
                    // the same way.
                    CustomErrorDetail errDetail = new CustomErrorDetail("Find threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }


        /// <summary>
        /// Inserts param via spNodeGroupInsert and returns the key that AddNewDelegate reads from
        /// the output parameter.
        /// </summary>
        public long? AddNew(EctdNodegroup param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    return TrsGenericConnectCommand1Param<long?, EctdNodegroup>("AddNew", CommandType.StoredProcedure, "spNodeGroupInsert", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs spNodeGroupDelete first and only then stamps lastupdate on the metadata rows of the
        /// same node group. If the delete throws, the stamp is never attempted. The value returned
        /// is the delete's row count, and the metadata update's count is discarded.
        /// </summary>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // The same key is passed to both helper calls, so the metadata rows stamped
                    // are those whose nodegroupkey equals the deleted group's key.
                    long? result = TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure, "spNodeGroupDelete", this.DeleteDelegate, param);

                    //Update the lastupdate date of the metadata to reflect changes in a NodeGroup.
                    string query = "update ectd_metadata set lastupdate = ? where nodegroupkey = ?";
                    TrsGenericConnectCommand1Param<long?, long>("Update Metadata NodeGroup", CommandType.Text, query, this.UpdateRelevantMetadataDelegate, param);

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Overwrites submission key, template key, parent key, parent template node id and sort
        /// order of the row whose key is param.NodeGroupKey. isdeleted is left unchanged. The
        /// returned count is 0 when no row has that key.
        /// </summary>
        public long? Update(EctdNodegroup param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // The placeholders are positional, so UpdateDelegate must add its parameters
                    // in exactly this order: the five set columns first, then nodegroupkey.
                    string command = "update ectd_nodegroup set "
                        + "submissionkey = ?, "
                        + "templatekey = ?, "
                        + "parentkey = ?, "
                        + "ParentTemplateNodeID = ?, "
                        +"sortorder = ? "
                        +"where nodegroupkey = ?";
                    
                    return TrsGenericConnectCommand1Param<long?, EctdNodegroup>("Update", CommandType.Text, command, this.UpdateDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Update threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        #endregion

        #region IDBAccess Members

        /// <summary>
        /// param0 picks the parent filter through Convert.ToBoolean: true gives parentkey &lt;&gt;
        /// -1, while false or null gives parentkey = -1. param1 is the application key through
        /// Convert.ToInt64, so null becomes 0.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // filter depending on whether we want the child nodegroups, or just the parent folders.

                    string parentNodeExpression = Convert.ToBoolean(param0) ? "parentkey <> -1" : "parentkey = -1";
                
                    DataSet ds = new DataSet("ectd_nodegroup");

					// For param0 true and param1 42 the text reads "select * from ectd_nodegroup
					// where isdeleted = 0 and parentkey <> -1 and submissionkey in (select
					// submissionkey from ectd_submission where isdeleted = 0 and applicationkey =
					// 42)".
					string command = "select * from ectd_nodegroup where isdeleted = 0 and " + parentNodeExpression + " and " 
															+ string.Format("submissionkey in (select submissionkey from ectd_submission where isdeleted = 0 and applicationkey = {0})", Convert.ToInt64(param1));
                    // The string passed after QueryTableDelegate is the argument handed to that
                    // inherited delegate. Here it matches the DataSet name, ectd_nodegroup.
                    DataTable t = TrsGenericConnectCommand1Param<DataTable, string>("Get NodeGroup by Key", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_nodegroup");

                    ds.Tables.Add(t);

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Query2DataSet threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// param0, param1 and param2 are unboxed straight to long, so each must be a boxed long. A
        /// boxed int or any other type fails with InvalidCastException, and null fails with
        /// NullReferenceException, before the database is reached. Both are then wrapped like any
        /// other error.
        /// </summary>
        public override Int32 Query3Int32(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query3Int32");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // A temporary EctdNodegroup only carries the three keys to QueryDelegate. Its
                    // other fields keep their defaults and are never sent.
                    EctdNodegroup node = new EctdNodegroup();
                    node.NodeGroupKey = (long)param0;
                    node.SubmissionKey = (long)param1;
                    node.TemplateKey = (long)param2;

                    // The Int32 returned is the scalar that QueryDelegate parsed from
                    // spNodeGroupGetIndex.
                    return TrsGenericConnectCommand1Param<Int32, EctdNodegroup>("Count NodeGroups", CommandType.StoredProcedure, "spNodeGroupGetIndex", this.QueryDelegate, node);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query3Int32 threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Query3Int32 threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }

        }

        /// <summary>
        /// The argument roles are the reverse of Query2DataSet: param0 is the application key and
        /// param1 the parent template node id.
        /// </summary>
        public override DataSet Execute2DataSet(Object param0, Object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute2DataSet");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // string.Format turns a null param1 into an empty string and any other object
                    // into its ToString text.
                    string templateNodeIdString = string.Format("{0}", param1);

                    // An empty id matches rows whose parenttemplatenodeid is null or empty.
                    // Otherwise single quotes are doubled so the value stays inside one SQL string
                    // literal; for example, a'b becomes parenttemplatenodeid='a''b'.
                    string parentTemplateNodeId = (StringHelper.IsNullOrEmpty(templateNodeIdString, true)) ? 
                        " and (parenttemplatenodeid is null or parenttemplatenodeid='') " : 
                        " and parenttemplatenodeid='" + templateNodeIdString.Replace("'", "''") + "' "; 

                    DataSet ds = new DataSet("ectd_nodegroup");

                    // The application key goes through Convert.ToInt64 before formatting, so only
                    // a number is placed after applicationkey =.
                    string command = "select * from ectd_nodegroup where isdeleted = 0 " + parentTemplateNodeId + " and " 
                                                + "submissionkey in " + string.Format("(select submissionkey from ectd_submission where isdeleted = 0 and applicationkey = {0})", Convert.ToInt64(param0));

                    DataTable t = TrsGenericConnectCommand1Param<DataTable, string>("Get NodeGroup by Application", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_nodegroup");
                    ds.Tables.Add(t);

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2DataSet threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Execute2DataSet threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Unlike Execute2DataSet, the template node test is applied to ectd_foldernode, not to the
        /// node group. A node group is returned when a non-deleted folder node that refers to it
        /// has the given templatenodeid and belongs to a non-deleted submission of the application.
        /// When templateNodeId is empty, a null or empty templatenodeid is matched instead.
        /// </summary>
        public  DataSet GetNodeGroups(long applicationId, string templateNodeId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetNodeGroups");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {		     
                    // Quotes in templateNodeId are doubled the same way as in Execute2DataSet.
                    string templateNodeIdQuery = (StringHelper.IsNullOrEmpty(templateNodeId, true)) ? 
                                                      " and (templatenodeid is null or templatenodeid='') " : 
                                                      " and templatenodeid='" + templateNodeId.Replace("'", "''") + "' "; 
                    DataSet ds = new DataSet("ectd_nodegroup");

                    // The two closing parentheses after the application key close both nested IN
                    // subqueries. For applicationId 7 and templateNodeId m1, the folder node test
                    // reads "templatenodeid='m1' and submissionkey in (select submissionkey from
                    // ectd_submission where isdeleted = 0 and applicationkey = 7))".
                    string command = "select * from ectd_nodegroup where isdeleted = 0 " +
                                      " and nodegroupkey in (select nodegroupkey from ectd_foldernode where isdeleted = 0 " + templateNodeIdQuery +
                                      " and submissionkey in (" +
                                      string.Format("select submissionkey from ectd_submission where isdeleted = 0 and applicationkey = {0}))", applicationId);
   
                    DataTable t = TrsGenericConnectCommand1Param<DataTable, string>("Get NodeGroup by Application", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_nodegroup");
                    ds.Tables.Add(t);

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetNodeGroups threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("GetNodeGroups threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns node groups of the submissions named in the 'Primary Submission Key' metadata of
        /// this application's 'us-admin-primary' groups. Those named submissions are not themselves
        /// limited to the application. Each row gains TemplateCategory from its template and
        /// PrimarySubmissionKey from the metadata of its own submission's 'us-admin-primary' group.
        /// </summary>
        public  DataSet GetPrimaryNodeGroups(bool includeParent, long applicationId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetPrimaryNodeGroups");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // Filter depending on whether we want the child nodegroups, or just the parent folders.
                    string parentNodeExpression = includeParent ? "ecNG1.parentkey <> -1" : "ecNG1.parentkey = -1";

                    DataSet ds = new DataSet("ectd_primary_nodegroup");
                 
                    // TemplateCategory and PrimarySubmissionKey are scalar subqueries, so each
                    // must yield at most one row per returned group. SQL Server raises an error
                    // when one yields more.
                    string command = string.Format (@"SELECT priNG.*,
                                (SELECT eTe.Category
                                  FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
                                  INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey
                                  WHERE priNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0 and {0}
		                        ) AS TemplateCategory,
                                (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
		                            INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
		                            INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
		                            INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
	                            WHERE t.TemplateName = 'us-admin-primary'
		                            AND md.MetadataName = 'Primary Submission Key'
		                            AND ng.SubmissionKey = priNG.SubmissionKey) AS PrimarySubmissionKey
                         FROM ECTD_NODEGROUP priNG
	                            INNER Join ectd_submission priS on priNG.SubmissionKey = priS.SubmissionKey
		                        WHERE priNG.SubmissionKey in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
										                        INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
										                        INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
											                    INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
											                        WHERE ecT.TemplateName = 'us-admin-primary'
												                        AND nonPriS.ApplicationKey = {1} 
												                        AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
												                        AND nonPriM.MetadataName = 'Primary Submission Key')
                                    AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0", parentNodeExpression, applicationId);

                    // The table is requested under the name ectd_primary_nodegroup, matching the
                    // DataSet.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_primary_nodegroup"));

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPrimaryNodeGroups threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("GetPrimaryNodeGroups threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }

        }

        /// <summary>
        /// Returns every non-deleted node group of the application's non-deleted submissions that
        /// passes the parent filter. Rows carry the same TemplateCategory and PrimarySubmissionKey
        /// columns as GetPrimaryNodeGroups. PrimarySubmissionKey is null when the group's
        /// submission has no 'us-admin-primary' group with that metadata.
        /// </summary>
        public DataSet GetNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetNodeGroupsIncludePrimarySubmission");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // Filter depending on whether we want the child nodegroups, or just the parent folders.
                    string parentNodeExpression1 = includeParent ? "ecNG1.parentkey <> -1" : "ecNG1.parentkey = -1";

                    // {0} and {2} apply the same test under different aliases: ecNG1 inside the
                    // category subquery and ecNG in the outer where. The subquery matches the same
                    // node group as the outer row, so for returned rows the inner copy never
                    // blanks the category by itself.
                    string parentNodeExpression2 = includeParent ? "ecNG.parentkey <> -1" : "ecNG.parentkey = -1";

                    DataSet ds = new DataSet("ectd_nodegroup");

                    // For includeParent false and applicationId 9, the outer where reads
                    // "ecS.applicationkey = 9 AND ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0 and
                    // ecNG.parentkey = -1".
                    string command = string.Format(@"SELECT ecNG.*,
		                    (SELECT eTe.Category
                              FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
                              INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey
                              WHERE ecNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0  and {0} 
		                    ) AS TemplateCategory,
                            (SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
		                        INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
		                        INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
		                        INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
	                        WHERE t.TemplateName = 'us-admin-primary'
		                        AND md.MetadataName = 'Primary Submission Key'
		                        AND ng.SubmissionKey = ecNG.SubmissionKey) AS PrimarySubmissionKey
                    FROM ectd_nodegroup ecNG INNER Join ectd_submission ecS ON ecNG.submissionkey = ecS.submissionkey 
                    WHERE ecS.applicationkey = {1} AND  ecNG.IsDeleted = 0 AND ecS.IsDeleted = 0  and {2}"
                   , parentNodeExpression1, applicationId, parentNodeExpression2);

                    // The single table is requested as ectd_nodegroup and added to the DataSet of
                    // the same name.
                    DataTable t = TrsGenericConnectCommand1Param<DataTable, string>("Get NodeGroup by Key", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_nodegroup");
                    ds.Tables.Add(t);

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetNodeGroupsIncludePrimarySubmission threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("GetNodeGroupsIncludePrimarySubmission threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        public  DataSet GetSpecialNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // Both expressions come from the same flag, so the returned groups and the
                    // linking groups are always filtered the same way: both parentkey <> -1 or
                    // both parentkey = -1.
                    string parentNodeExpression1 = includeParent ? "priNG.parentkey <> -1" : "priNG.parentkey = -1";
                    string parentNodeExpression2 = includeParent ? "nonPriNG.parentkey <> -1" : "nonPriNG.parentkey = -1";

                    // On PostgreSQL the primary group's SubmissionKey is cast to character varying
                    // before the IN comparison with MetadataValue. Other providers use the bare
                    // column. The chosen text fills {1}.
                    DbProvider dbProvider = GetDbProvider();
                    string priamrySubmissionKey = dbProvider == DbProvider.POSTGRE ? "CAST (priNG.SubmissionKey AS character varying)" : "priNG.SubmissionKey";
                    
                    DataSet ds = new DataSet("ectd_nodegroup");
                    
                    // The parent filter is applied twice: to the returned primary groups through
                    // the join condition ({0}), and to the linking 'us-admin-primary' groups
                    // ({3}). Only groups whose template is 'elneren' or 'node-extension' are returned.
                    string command = string.Format(@"SELECT priNG.* FROM ECTD_NODEGROUP priNG
	                            INNER Join ectd_submission priS on priNG.SubmissionKey = priS.SubmissionKey AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0  and {0} 
	                            INNER Join ECTD_TEMPLATE ecT on priNG.TemplateKey = ecT.TemplateKey
		                            WHERE {1} in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
										                            INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
										                            INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
										                            INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
											                            WHERE ecT.TemplateName = 'us-admin-primary' 
												                            AND nonPriS.ApplicationKey = {2}
												                            AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 and {3}
												                            AND nonPriM.MetadataName = 'Primary Submission Key')
			                            AND ecT.TemplateName in ('elneren','node-extension')", parentNodeExpression1, priamrySubmissionKey, applicationId, parentNodeExpression2);

                    // Only priNG.* columns come back, with no TemplateCategory or
                    // PrimarySubmissionKey. The table is requested as ectd_primary_specificnode
                    // inside a DataSet named ectd_nodegroup.
                    DataTable t = TrsGenericConnectCommand1Param<DataTable, string>("Get NodeGroup by Key", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_primary_specificnode");
                    ds.Tables.Add(t);

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Query2DataSet threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Uses the same primary-group selection and extra columns as GetPrimaryNodeGroups, with
        /// three differences: there is no parent key test, the query uses DISTINCT, and the primary
        /// group's own parenttemplatenodeid must equal parentTemplateNodeId. When
        /// parentTemplateNodeId is empty, a null or empty parenttemplatenodeid is matched.
        /// </summary>
        public  DataSet GetPrimaryNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetPrimaryNodeGroupsbyParentTemplate");

            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // The provider check chooses the same cast as in
                    // GetSpecialNodeGroupsIncludePrimarySubmission. The text fills {0}, the left
                    // side of the IN test.
                    DbProvider dbProvider = GetDbProvider();
                    string priamrySubmissionKey = string.Empty;
                    if (dbProvider == DbProvider.POSTGRE)
                    {
                        priamrySubmissionKey = "CAST(priNG.SubmissionKey as character varying)";
                    }
                    else
                    {
                        priamrySubmissionKey = "priNG.SubmissionKey";
                    }
                    // Quotes are doubled as in Execute2DataSet. The filter starts with " and "
                    // because it is appended to the end of the outer where clause as {2}.
                    string parentTemplateNodeExpress = (StringHelper.IsNullOrEmpty(parentTemplateNodeId, true)) ? 
                                                            " and (priNG.parenttemplatenodeid is null or priNG.parenttemplatenodeid='') " : " and priNG.parenttemplatenodeid='" + parentTemplateNodeId.Replace("'", "''") + "' ";

                    DataSet ds = new DataSet("ectd_primary_nodegroup");

                    string command = string.Format(@"SELECT distinct priNG.*,
											(SELECT eTe.Category
												FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
												INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey
												WHERE priNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0
											) AS TemplateCategory,
											(SELECT md.MetadataValue FROM ECTD_NODEGROUP ng
												INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey
												INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey
												INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey
											WHERE t.TemplateName = 'us-admin-primary'
												AND md.MetadataName = 'Primary Submission Key'
												AND ng.SubmissionKey = priNG.SubmissionKey) AS PrimarySubmissionKey
								FROM ECTD_NODEGROUP priNG
								INNER Join ectd_submission priS on priNG.SubmissionKey = priS.SubmissionKey
								WHERE {0} in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG
																INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey
																INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey
																INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey
																	WHERE ecT.TemplateName = 'us-admin-primary'
																		AND nonPriS.ApplicationKey = {1} 
																		AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0
																		AND nonPriM.MetadataName = 'Primary Submission Key')
								AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0 
								{2}", priamrySubmissionKey, applicationId, parentTemplateNodeExpress);

                    // The result table is named ectd_primary_nodegroup, matching the DataSet.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetPrimaryNodeGroupsbyParentTemplate", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_primary_nodegroup"));
                
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPrimaryNodeGroupsbyParentTemplate threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("GetPrimaryNodeGroupsbyParentTemplate threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }		

		/// <summary>
		/// Like GetPrimaryNodeGroupsbyParentTemplate, but narrowed through folder nodes. The join
		/// links folder nodes by submission, not by node group key, so every primary group of a
		/// submission is kept once any non-deleted folder node of that submission has the given
		/// templatenodeid.
		/// </summary>
		public DataSet GetPrimaryNodeGroupsByTemplate(long applicationId, string templateNodeId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetPrimaryNodeGroupsByTemplate");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {

                try
                {
                    // With an empty templateNodeId, the folder node must have a null or empty
                    // templatenodeid. Otherwise quotes are doubled as elsewhere.
                    string templateNodeIdQuery = (StringHelper.IsNullOrEmpty(templateNodeId, true)) ? 
                                                      " and (priFN.templatenodeid is null or priFN.templatenodeid='') " : 
                                                      " and priFN.templatenodeid='" + templateNodeId.Replace("'", "''") + "' ";

                    DataSet ds = new DataSet("ectd_primary_nodegroup");

                    DbProvider dbProvider = GetDbProvider();
                    // Same provider-dependent left side for the IN test as in the other
                    // primary-group queries.
                    string priamrySubmissionKey = dbProvider == DbProvider.POSTGRE ? "CAST(priNG.SubmissionKey as character varying)" : "priNG.SubmissionKey";

                    // The folder node join yields one copy of a group per matching folder node of
                    // its submission. DISTINCT collapses them, so three matching folder nodes give
                    // one row instead of three.
                    string command = string.Format(@"SELECT distinct priNG.*, 
											(SELECT eTe.Category 
												FROM ectd_nodegroup ecNG1 INNER Join ectd_submission s ON ecNG1.submissionkey = s.submissionkey 
												INNER Join ectd_template eTe ON ecNG1.TemplateKey = eTe.TemplateKey 
												WHERE priNG.NodeGroupKey = ecNG1.NodeGroupKey AND  ecNG1.IsDeleted = 0 
											) AS TemplateCategory,
											(SELECT md.MetadataValue FROM ECTD_NODEGROUP ng 
												INNER Join ECTD_SUBMISSION s ON ng.SubmissionKey = s.SubmissionKey 
												INNER Join ECTD_METADATA md ON ng.NodeGroupKey = md.NodeGroupKey 
												INNER Join ECTD_TEMPLATE t ON ng.TemplateKey = t.TemplateKey 
											WHERE t.TemplateName = 'us-admin-primary' 
												AND md.MetadataName = 'Primary Submission Key' 
												AND ng.SubmissionKey = priNG.SubmissionKey) AS PrimarySubmissionKey 
								FROM ECTD_NODEGROUP priNG 
								INNER Join ectd_submission priS on priNG.SubmissionKey = priS.SubmissionKey 
								INNER Join ectd_foldernode priFN on priFN.SubmissionKey = priS.SubmissionKey and priFN.IsDeleted = 0 
								WHERE {0} in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
																INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
																INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
																INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
																	WHERE ecT.TemplateName = 'us-admin-primary' 
																		AND nonPriS.ApplicationKey = {1} 
																		AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																		AND nonPriM.MetadataName = 'Primary Submission Key') 
								AND priNG.IsDeleted = 0 AND priS.IsDeleted = 0 
								{2}", priamrySubmissionKey, applicationId, templateNodeIdQuery);

                     // The table is requested as ectd_primary_nodegroup and becomes the only table
                     // of the returned DataSet.
                     ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetPrimaryNodeGroupsByTemplate", CommandType.Text, command,
                        this.QueryTableDelegate, "ectd_primary_nodegroup"));

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPrimaryNodeGroupsByTemplate threw exception: ", e);
                    CustomErrorDetail errDetail = new CustomErrorDetail("GetPrimaryNodeGroupsByTemplate threw exception", e.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }

        }
        #endregion
    }
}
