/*
 * Reads and writes custom status records, each holding a key, a name, a type and a system flag,
 * over OleDb commands. Each public method picks SQL text or a stored procedure name and passes it,
 * with a delegate and one argument, to the inherited connect helpers. The delegate binds
 * parameters and runs the command. Failures inside delegates and the private helpers are logged
 * and rethrown as they are. The public methods log them and then throw a new plain Exception built
 * from the original message. IsCustomStatusUsed asks two stored procedures whether a key is
 * referenced and returns true if either says so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Base {
    /// <summary>
    /// Data access for custom statuses, built on the shared DBAccess plumbing and exposed through
    /// ICustomStatusDBAccess.
    /// </summary>
    public class CustomStatusDBAccess: DBAccess, ICustomStatusDBAccess {
        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The fixed name that identifies this accessor to the DBAccess base.
        /// </summary>
        public override string Name { get { return "CUSTOMSTATUS"; } }

        #region Private functions
        /// <summary>
        /// Returns null rather than an empty list when the reader has no rows, so callers must
        /// check for null. A DBNull key makes Int64.Parse fail on the empty string. A null name or
        /// type becomes an empty string, and a null IsSystem becomes 0.
        /// </summary>
        private IList<VelvovoCustomstatus> ReaderToList(IDataReader reader) {
            IList<VelvovoCustomstatus> l = null;

            while (reader.Read()) {
                // The list is created only once the first row has been read, which is why it stays
                // null when there are no rows.
                if (l == null)
                    l = new List<VelvovoCustomstatus>();

                VelvovoCustomstatus a = new VelvovoCustomstatus();
                a.CustomStatusKey = Int64.Parse(reader["CustomStatusKey"].ToString());
                a.StatusName = (reader["StatusName"] == DBNull.Value ? string.Empty : reader["StatusName"].ToString());
                a.StatusType = (reader["StatusType"] == DBNull.Value ? string.Empty : reader["StatusType"].ToString());
                a.IsSystem = (reader["IsSystem"] == DBNull.Value ? 0 : int.Parse(reader["IsSystem"].ToString()));
                l.Add(a);
            }
            return l;
        }

        #endregion

        #region Trs Delegates

        /// <summary>
        /// Binds the insert procedure's parameters and returns the new key from its output
        /// parameter. OleDb binds parameters by position, so the order of these Add calls must
        /// match the procedure's parameter list.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoCustomstatus param) {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate")) {
                try {
                    // The key is an output parameter: the procedure fills it in, and its value is
                    // read back after execution.
                    IDbDataParameter p = insertCommand.Parameters.Add("CustomStatusKey", OleDbType.BigInt, 0, "CustomStatusKey");
                    p.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("StatusName", OleDbType.VarWChar, 100, "StatusName").Value = param.StatusName;
                    insertCommand.Parameters.Add("StatusType", OleDbType.VarWChar, 0, "StatusType").Value = param.StatusType;
                    insertCommand.Parameters.Add("IsSystem", OleDbType.Integer, 0, "IsSystem").Value = param.IsSystem;
                    insertCommand.ExecuteNonQuery();
                    // Unboxes the output value. If the procedure leaves it as DBNull, this cast
                    // throws and the exception goes to the catch below.
                    return (Int64?)p.Value;
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the affected row count from ExecuteNonQuery, widened to Int64?. A key that
        /// matches no row gives 0, not an error.
        /// </summary>
        protected Int64? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoCustomstatus param) {

            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate")) {

                try {
                    // Added in the same order as the four placeholders in Update's SQL: name,
                    // type, flag, and then the key for the where clause.
                    updateCommand.Parameters.Add("StatusName", OleDbType.VarWChar, 100, "StatusName").Value = param.StatusName;
                    updateCommand.Parameters.Add("StatusType", OleDbType.VarWChar, 0, "StatusType").Value = param.StatusType;
                    updateCommand.Parameters.Add("IsSystem", OleDbType.Integer, 0, "IsSystem").Value = param.IsSystem;
                    updateCommand.Parameters.Add("CustomStatusKey", OleDbType.BigInt, 0, "CustomStatusKey").Value = param.CustomStatusKey;

                    return updateCommand.ExecuteNonQuery();
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fills the two placeholders of GetCustomStatus's query, name first and type second, and
        /// maps the rows with ReaderToList, so no match gives null.
        /// </summary>
        protected IList<VelvovoCustomstatus> FindDelegate(ITrsDbCommand cmd, VelvovoCustomstatus param) {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate")) {
                try {
                    cmd.Parameters.Add("StatusName", OleDbType.VarWChar, 100, "StatusName").Value = param.StatusName;
                    cmd.Parameters.Add("StatusType", OleDbType.VarWChar, 0, "StatusType").Value = param.StatusType;
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Calls a usage-check procedure with the key as input and reads an integer output flag.
        /// Convert.ToBoolean turns any nonzero value into true, for example 2 gives true and 0
        /// gives false.
        /// </summary>
        protected Boolean VerifyDelegate(ITrsDbCommand cmd, Int64 param) {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside VerifyDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "VerifyDelegate")) {

                try {
                    cmd.Parameters.Add("CustomStatusKey", OleDbType.BigInt, 0, "CustomStatusKey").Value = param;
                    // Unlike the other parameters, this name carries an @ prefix. With OleDb's
                    // positional binding, only its place after the key matters.
                    IDbDataParameter p = cmd.Parameters.Add("@isCustomStatusUsed", OleDbType.Integer, 0, "isCustomStatusUsed");
                    p.Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    return Convert.ToBoolean(p.Value);
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("VerifyDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Binds name and type in placeholder order, then has the inherited QueryTableDelegate load
        /// the result into a table named VelvovoCustomstatus.
        /// </summary>
        protected DataTable Query2BoolDelegate(ITrsDbCommand cmd, VelvovoCustomstatus param) {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2BoolDelegate")) {
                try {
                    cmd.Parameters.Add("StatusName", OleDbType.VarWChar, 100, "StatusName").Value = param.StatusName;
                    cmd.Parameters.Add("StatusType", OleDbType.VarWChar, 0, "StatusType").Value = param.StatusType;
                    return QueryTableDelegate(cmd, "VelvovoCustomstatus");
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2BoolDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        #region IRepository Interface

        /// <summary>
        /// Inserts through the spCustomStatusInsert stored procedure and returns the key produced
        /// by AddNewDelegate. On failure, only the message text reaches the caller in the new
        /// Exception. The original exception is logged but not attached as the inner exception.
        /// </summary>
        public Int64? AddNew(VelvovoCustomstatus param) {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew")) {
                try {
                    return TrsGenericConnectCommand1Param<Int64?, VelvovoCustomstatus>("AddNew", CommandType.StoredProcedure, "spCustomStatusInsert", AddNewDelegate, param);
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail r = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(r.ErrorString);
                }
            }
        }

        public Int64? Update(VelvovoCustomstatus param) {

            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update")) {

                try {

                    // Positional placeholders filled by UpdateDelegate. Changing their order here
                    // means changing the order of the Add calls there too.
                    string cmdSql = "update velvovo_customstatus set statusname = ?, statustype = ?, issystem=? where customstatuskey = ? ";
                    return TrsGenericConnectCommand1Param<Int64?, VelvovoCustomstatus>("Update", CommandType.Text, cmdSql, UpdateDelegate, param);

                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail r = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(r.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes by key and returns the affected row count from the inherited
        /// ExecuteNoneQueryDelegate, widened from int. A key with no matching row returns 0.
        /// </summary>
        public Int64? Delete(Int64 param) {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete")) {
                try {
                    // The key goes into the SQL text directly instead of as a parameter. Being an
                    // Int64, it formats only as digits with an optional minus sign, for example 42
                    // gives "... customstatuskey = 42".
                    string cmdSql = string.Format("delete from velvovo_customstatus where customstatuskey = {0}", param);
                    return TrsGenericConnectCommand<int>("Delete", CommandType.Text, cmdSql, ExecuteNoneQueryDelegate);

                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail r = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(r.ErrorString);
                }
            }
        }
        #endregion

        #region DBAccess overrides

        /// <summary>
        /// Returns a DataSet with one table named VelvovoCustomstatus holding every status of the
        /// given type. The match on type is exact.
        /// </summary>
        public override DataSet Query1DataSet(object param0) {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet")) {
                try {
                    if (Log.IsDebugEnabled)
                        Log.Debug("inside function Query1DataSet");

                    DataSet ds = new DataSet();
                    string cmdSql = "select * from velvovo_customstatus where statustype = ? ";
                    // Convert.ToString turns a null argument into an empty string, so a null type
                    // queries for statustype equal to the empty string instead of failing.
                    string statusType = Convert.ToString(param0);
                    // Here the generic string argument is the table name handed to the lambda. The
                    // status type reaches the command through the captured local instead.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, cmdSql,
                        (cmd, tableName) => {
                            cmd.Parameters.Add("StatusType", OleDbType.VarWChar, 0, "StatusType").Value = statusType;
                            return QueryTableDelegate(cmd, tableName);
                        }, "VelvovoCustomstatus"));
                    return ds;
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail r = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(r.ErrorString);
                }
            }
        }

        /// <summary>
        /// Finds one status by name and type and returns null when none matches. The name is
        /// compared case-insensitively and the type exactly.
        /// </summary>
        public VelvovoCustomstatus GetCustomStatus(string statusName, string statusType) {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetCustomStatus")) {
                try {
                    if (Log.IsDebugEnabled)
                        Log.Debug("inside function GetCustomStatus");

                    // Upper() on the column together with ToUpper() on the argument makes the name
                    // match ignore case. For example, "Draft" becomes "DRAFT" and matches a stored
                    // "draft".
                    string cmdSql = "select * from velvovo_customstatus where Upper(statusname) = ? and statustype = ? ";
                    IList<VelvovoCustomstatus> l = TrsGenericConnectCommand1Param<IList<VelvovoCustomstatus>, VelvovoCustomstatus>
                                               ("Query", CommandType.Text, cmdSql, FindDelegate, new VelvovoCustomstatus() { StatusName = statusName.ToUpper(), StatusType = statusType });
                    // ReaderToList gives null for no rows, so both null and an empty list end up
                    // as null. When several rows match, only the first is returned.
                    return (l == null ? null : l.FirstOrDefault());
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCustomStatus threw exception", ex);
                    CustomErrorDetail r = new CustomErrorDetail("GetCustomStatus threw exception", ex.Message);
                    throw new Exception(r.ErrorString);
                }
            }
        }


        /// <summary>
        /// Tells whether a status with this name (ignoring case) and this exact type exists. It
        /// runs the same query as GetCustomStatus but loads a DataTable instead of mapped objects.
        /// </summary>
        public override bool Query2Bool(object param0, object param1) {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2Bool")) {
                try {
                    if (Log.IsDebugEnabled)
                        Log.Debug("inside function Query2Bool");

                    // Both arguments must be strings or null. Any other type makes the cast throw,
                    // and the catch rewraps that exception.
                    string statusName = (string)param0;
                    string statusType = (string)param1;
                    string cmdSql = "select * from velvovo_customstatus where Upper(statusname) = ? and statustype = ? ";
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, VelvovoCustomstatus>("Query2Bool", CommandType.Text, cmdSql, Query2BoolDelegate,
                                                                                              new VelvovoCustomstatus() { StatusName = statusName.ToUpper(), StatusType = statusType });
                    // Any row at all counts as existing; duplicates count the same as a single
                    // match.
                    return (dt != null && dt.Rows.Count > 0);

                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2Bool threw exception", ex);
                    CustomErrorDetail r = new CustomErrorDetail("Query2Bool threw exception", ex.Message);
                    throw new Exception(r.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns true when either the submission check or the viewer check reports the key as
        /// used. Unlike the other public methods, it adds no timer of its own; each helper times
        /// its own call.
        /// </summary>
        public bool IsCustomStatusUsed(long customStatusKey) {

            bool isStatusInEctd;
            bool isStatusInViewer;
                try
                {
                    // Each helper rethrows on failure, so a failed check is reported as an error.
                    isStatusInEctd = IsStatusUsedInEctd(customStatusKey);
                    // The viewer check runs even when the submission check already returned true,
                    // so both procedures are always called unless the first one throws.
                    isStatusInViewer = IsStatusUsedInViewer(customStatusKey);
                    if (isStatusInEctd || isStatusInViewer)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    // The message says Query1Bool rather than the method's own name, so search the
                    // logs for that text when tracing failures here.
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1Bool threw exception: ", ex);
                    CustomErrorDetail r = new CustomErrorDetail("Query1Bool threw exception", ex.Message);
                    throw new Exception(r.ErrorString);
                }
        }

        /// <summary>
        /// Asks spIsCustomStatusUsed whether any submission references this key. Any exception is
        /// logged when error logging is on and then rethrown to the caller.
        /// </summary>
        private Boolean IsStatusUsedInEctd(Int64 status) {
            using (LogTimerFactory.DatabaseRunTimer(Log, "IsStatusUsedInEctd")) {
                try {
                    // Wraps the stored procedure call in its own timer and logging. VerifyDelegate
                    // supplies the key and reads the output flag.
                    Boolean k = TrsGenericConnectCommand1Param<Boolean, Int64>
                                               ("IsStatusUsedInEctd", CommandType.StoredProcedure, "spIsCustomStatusUsed", VerifyDelegate, status);

                    return k;
                } catch (Exception ex) {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsStatusUsedInEctd threw exception: ", ex);
                    throw;
                }
            }

        }
        /// <summary>
        /// Same as the submission check, but calls spVWRIsCustomStatusUsed for the viewer. A
        /// failure is rethrown as well.
        /// </summary>
        private Boolean IsStatusUsedInViewer(Int64 status)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "IsStatusUsedInViewer"))
            {
                try
                {
                    // Same call shape as the submission check, against the viewer procedure. The
                    // two procedures are expected to take the same key input and integer output
                    // parameter.
                    Boolean k = TrsGenericConnectCommand1Param<Boolean, Int64>
                                               ("IsStatusUsedInViewer", CommandType.StoredProcedure, "spVWRIsCustomStatusUsed", VerifyDelegate, status);

                    return k;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsStatusUsedInViewer threw exception: ", ex);
                    throw;
                }
            }

        }
        #endregion
    }
}
