/*
 * Reads and writes leaf-node history rows through the shared DBAccess connection helpers. AddNew
 * runs the spLeafHistoryInsert stored procedure and hands AddNewDelegate to
 * TrsGenericConnectCommand1Param, so that the delegate binds the parameters, executes the command
 * and returns the generated HistoryKey. Query1DataSet and GetHistoryLeafListByAppId build text
 * queries and pass them, with QueryTableDelegate, to the same helper, then wrap the one table it
 * returns in a new DataSet. The insert and query methods run inside a database run timer, log any
 * failure and rethrow it as a plain Exception that carries a CustomErrorDetail error string.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class LeafNodeHistoryDBAccess : DBAccess, ILeafNodeHistoryDBAccess
    {
        #region Connection Info

        public override string Name
        {
            get
            {
                return "LEAFNODEHISTORY";
            }
        }

        #endregion Connection Info

        #region Add

        /// <summary>
        /// Binds the parameters to the command it is given and executes it. Parameters are added in
        /// the order below, and OleDb matches them to the stored procedure by position, so adding,
        /// removing or reordering one has to match spLeafHistoryInsert.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, EctdLeafnodehistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter param1 = insertCommand.Parameters.Add(
                        "HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
                    // HistoryKey is filled by the procedure and read back once ExecuteNonQuery
                    // returns.
                    param1.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("LeafNodeKey", OleDbType.BigInt, 0, "LeafNodeKey").Value = param.LeafNodeKey;
                    insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
                    // Only UserName maps null to DBNull. The other string fields are bound as they
                    // are.
                    insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName ?? (object)DBNull.Value;
                    // The action date comes from GetCurrentDateTime, not from the passed object.
                    insertCommand.Parameters.Add("ActionDate", OleDbType.Date, 8, "ActionDate").Value = GetCurrentDateTime();
                    insertCommand.Parameters.Add("ReasonForChange", OleDbType.VarWChar, 2500, "ReasonForChange").Value = param.ReasonForChange;
                    insertCommand.Parameters.Add("StringResourceId", OleDbType.VarWChar, 400, "StringResourceId").Value = param.StringResourceId;
                    insertCommand.Parameters.Add("Param0", OleDbType.VarWChar, 2000, "Param0").Value = param.Param0;
                    insertCommand.Parameters.Add("Param1", OleDbType.VarWChar, 2000, "Param1").Value = param.Param1;
                    insertCommand.Parameters.Add("Param2", OleDbType.VarWChar, 2000, "Param2").Value = param.Param2;
                    insertCommand.Parameters.Add("Param3", OleDbType.VarWChar, 2000, "Param3").Value = param.Param3;
                    insertCommand.Parameters.Add("Param4", OleDbType.VarWChar, 2000, "Param4").Value = param.Param4;
                    insertCommand.Parameters.Add("Param5", OleDbType.VarWChar, 2000, "Param5").Value = param.Param5;
                    insertCommand.ExecuteNonQuery();
                    // If the output value comes back as DBNull, this cast throws, and the catch
                    // below logs the error and rethrows it.
                    return (long?)param1.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace, so the AddNew handler logs the
                    // real cause.
                    throw;
                }
            }
        }

        public Int64? AddNew(EctdLeafnodehistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Int64?, EctdLeafnodehistory>("AddNew", CommandType.StoredProcedure, "spLeafHistoryInsert",
                        AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);

                    CustomErrorDetail errorDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    // The original exception type and stack trace are lost here. Callers get only
                    // the message text inside ErrorString.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        #endregion Add

        #region Query

        public override DataSet Query1DataSet(Object param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet ds = new DataSet();

                    // The argument must be a boxed Int64. An int or a null throws, and the
                    // exception is reported through the catch below.
                    Int64 leafNodeKey = (Int64)param;
                    // The query returns the key a second time under the alias SubjectKey, adds a
                    // constant 4 as SubjectType, and then lists every history column.
                    string query = string.Format(@"select leafnodekey as {0}, 4 as {1}, ectd_leafnodehistory.* from ectd_leafnodehistory where leafnodekey = {2}",
                                "SubjectKey", "SubjectType", leafNodeKey);

                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, String>("Query1DataSet", CommandType.Text, query,
                        QueryTableDelegate, "EctdLeafnodehistory"));
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);

                    CustomErrorDetail errorDetail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        #endregion Query

        #region GetHistoryLeafList
        public DataSet GetHistoryLeafListByAppId(long applicationId)
        {
            var ds = new DataSet();
            string query = string.Empty;
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetHistoryLeafListByAppId"))
            {
                try
                {
                    // Groups the history by leaf for every submission of the application. Example:
                    // a leaf with a Created row at t1 and later rows at t2 < t3 gives Createddate
                    // t1 and ModifiedDate t3. A leaf with no Created row gets a null Createddate,
                    // because MAX ignores the nulls that its CASE yields.
                    query = string.Format(@"
					SELECT
					h.leafnodekey,
					MAX(CASE
					WHEN h.stringresourceid LIKE 'AuditTrail.Leaf.Created%'
					THEN h.actiondate
					END) AS Createddate,

					MAX(CASE
					WHEN h.stringresourceid NOT LIKE 'AuditTrail.Leaf.Created%'
					THEN h.actiondate
					END) AS ModifiedDate
	
					FROM ectd_leafnodehistory h
					INNER JOIN ectd_leafnode leaf
					ON leaf.leafnodekey = h.leafnodekey
					INNER JOIN ectd_submission sub
					ON sub.submissionkey = leaf.submissionkey
					WHERE sub.applicationkey = {0}
					GROUP BY h.leafnodekey", applicationId);

                    // The method name, found by reflection, is passed both as the operation name
                    // and as the delegate's string argument.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>(MethodInfo.GetCurrentMethod().Name, CommandType.Text, query, QueryTableDelegate, MethodInfo.GetCurrentMethod().Name));
                    return ds;
                }
                catch (Exception exc)
                {

                    if (Log.IsErrorEnabled) Log.Error("GetHistoryLeafListByAppId threw exception", exc);

                    CustomErrorDetail errorDetail = new CustomErrorDetail("GetHistoryLeafListByAppId threw exception", exc.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        #endregion GetHistoryLeafList

        #region Misc

        /// <summary>
        /// A single static logger, named after the declaring type, is shared by every instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Misc
    }
}
