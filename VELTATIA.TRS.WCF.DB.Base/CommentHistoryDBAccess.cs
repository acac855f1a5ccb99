/*
 * Records and reads the history of a comment in ectd_commenthistory. AddNew passes a
 * stored-procedure name and AddNewDelegate to the base helper TrsGenericConnectCommand1Param,
 * which calls the delegate with a command. The delegate binds the parameters in the procedure's
 * positional order, runs the procedure and reads back the generated key. Query1DataSet builds text
 * SQL for one comment's rows and returns them as a single-table DataSet. Each method runs inside a
 * database run timer and logs failures, and the public methods rethrow those failures as a plain
 * Exception built from CustomErrorDetail.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class CommentHistoryDBAccess : DBAccess, ICommentHistoryDBAccess
    {
        /// <summary>
        /// One logger for the class, named after the declaring type; every method here passes it to
        /// its timer and writes its debug and error output through it.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get { return "COMMENTHISTORY"; } }

        /// <summary>
        /// Runs on the command that TrsGenericConnectCommand1Param hands it. HistoryKey is added
        /// first as an output, and the rest follow in the order spCommentHistoryInsert expects,
        /// because OleDb matches stored-procedure parameters by position. Reordering these lines
        /// would shift values into the wrong procedure arguments.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, EctdCommenthistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter ps_HistoryKey = insertCommand.Parameters.Add("HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
                    ps_HistoryKey.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("CommentKey", OleDbType.BigInt, 0, "CommentKey").Value = param.CommentKey;
                    insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
                    insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
                    // ActionDate comes from GetCurrentDateTime, not from param, so any date the
                    // caller set on the object is not sent.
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
                    return (long?)ps_HistoryKey.Value;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // Rethrows the exception unchanged, so the handler in AddNew sees the original
                    // exception and wraps it.
                    throw;
                }
            }
        }

        public long? AddNew(VELTATIA.TRS.Common.Data.Domain.EctdCommenthistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The returned key is the value AddNewDelegate read from the HistoryKey output
                    // parameter.
                    return (long?)TrsGenericConnectCommand1Param<long?, EctdCommenthistory>("AddNew", CommandType.StoredProcedure, "spCommentHistoryInsert", AddNewDelegate, param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    // Callers get a new Exception that carries only the CustomErrorDetail text;
                    // the original exception and its stack trace appear only in the log above.
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet ds = new DataSet();

                    // param0 is unboxed, so it must hold a long. A boxed int fails with
                    // InvalidCastException, and the catch below turns that into the wrapped
                    // Exception.
                    long CommentKey = (long)param0;
                    // Adds SubjectKey, a copy of commentkey, and a constant SubjectType of 5 ahead
                    // of all table columns. For example, 42 gives "... where commentkey = 42".
                    string sql = string.Format("select commentkey as {0}, 5 as {1}, ectd_commenthistory.* from ectd_commenthistory where commentkey = {2}",
                                                     "SubjectKey", "SubjectType", CommentKey);
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet",
                                                     CommandType.Text, sql,
                                                     QueryTableDelegate, "EctdCommenthistory"));

                    return ds;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        public EctdCommenthistory Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(EctdCommenthistory param)
        {
            throw new NotImplementedException();
        }

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }
    }
}
