/*
 * Stores and reads user history rows for the USERHISTORY repository. It inserts through a stored
 * procedure, deletes by key, lists one user's history, and builds the audit-trail and login/logout
 * report queries. AddNew, Delete and the query methods each run inside a database run timer, log
 * any failure, and rethrow it as a plain Exception built from a CustomErrorDetail message. The
 * protected delegates log and rethrow the original exception unchanged. SQL text is assembled here
 * and passed with a delegate to the inherited TrsGenericConnectCommand helpers, which hand the
 * command to that delegate. PostgreSQL, Oracle and the default provider get different SQL, chosen
 * from GetDbProvider() on each call.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;

using log4net;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;

using VELTATIA.TRS.Common.Data.Interface.Enums;

using VELTATIA.TRS.WCF.DB.Interface;

using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Implements IUserHistoryDBAccess on top of DBAccess; Find and Update are declared but not
    /// supported.
    /// </summary>
    public class UserHistoryDBAccess : DBAccess, IUserHistoryDBAccess
    {
        #region Class Parameters
        /// <summary>
        /// A single logger keyed on the declaring type, shared by every instance; the
        /// IsDebugEnabled and IsErrorEnabled checks skip building messages when that level is off.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        
        #region Database Access Interfaces
        /// <summary>
        /// Overrides the base Name with the fixed string "USERHISTORY".
        /// </summary>
        public override string Name
        {
            get { return "USERHISTORY"; }
        }

        /// <summary>
        /// Fills and runs the insert command that AddNew supplies for spVELVOVOUserHistoryInsert,
        /// then returns the key the procedure writes back.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoUserhistory param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The key comes back through this output parameter, so it has no input value;
                    // its Value is read only after ExecuteNonQuery has run.
                    IDbDataParameter returnedKey = insertCommand.Parameters.Add("HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
                    returnedKey.Direction = ParameterDirection.Output;

                    // Parameters go in this fixed order, starting with the output key. OleDb binds
                    // parameters by position, so the order must match the procedure's parameter
                    // list.
                    insertCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;
                    insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
                    insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
                    // The action date is taken from GetCurrentDateTime() when the row is written;
                    // any date on param is not used.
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
                    // Casts the boxed output value to a nullable Int64 to match the AddNew return
                    // type.
                    return (Int64?)returnedKey.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original exception and stack, so AddNew's catch sees
                    // the real failure and wraps it.
                    throw;
                }
            }
        }
        #endregion

        #region IRepository<VelvovoUserhistory>
        /// <summary>
        /// Inserts one history row by running the stored procedure through AddNewDelegate, and
        /// returns the generated key.
        /// </summary>
        public Int64? AddNew(VelvovoUserhistory param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Int64?, VelvovoUserhistory>("AddNew", CommandType.StoredProcedure, "spVELVOVOUserHistoryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);

                    // Only ex.Message travels on; the original exception is logged but not
                    // attached to the new one as an inner exception.
                    var d = new CustomErrorDetail("AddNew threw exception", ex.Message);

                    throw new Exception(d.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes the row with the given history key. The key is a 64-bit integer, so it is
        /// formatted straight into the SQL text.
        /// </summary>
        public Int64? Delete(Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    String strSQL = String.Format("delete from velvovo_userhistory where historykey = {0}",
                                                  param);
                    // ExecuteNoneQueryDelegate yields an int, which is widened to Int64 for the
                    // return type.
                    return (Int64)TrsGenericConnectCommand<int>("Delete", CommandType.Text, strSQL, ExecuteNoneQueryDelegate); ;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    var d = new CustomErrorDetail("Delete threw exception", ex.Message);

                    throw new Exception(d.ErrorString);
                }
            }
        }
        #endregion

        #region IQueryRepositoryFlexi<N, T>

        /// <summary>
        /// Returns one user's history, newest first, as a single table named VelvovoUserhistory
        /// inside a new DataSet.
        /// </summary>
        public DataSet GetUserHistory(Int64 userKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetUserHistory"))
            {
                try
                {

                    DataSet auditTrailDataset = new DataSet();

                    // Every row gets two constant leading columns: SubjectKey repeats userkey, and
                    // SubjectType is the literal 7. With userKey 42 the query starts "select
                    // userkey as SubjectKey, 7 as SubjectType, …".
                    int SUBJECTTYPE = 7;
                    string strSQL = String.Format("select userkey as {0}, {1} as {2}, velvovo_userhistory.* from velvovo_userhistory where userkey = {3} order by {4} desc",
                                            "SubjectKey",
                                            SUBJECTTYPE, "SubjectType",
                                            userKey,
                                            "ActionDate");

                    // The last argument is the table name that QueryTableDelegate gives to the
                    // result.
                    auditTrailDataset.Tables.Add(this.TrsGenericConnectCommand1Param<DataTable, String>("GetUserHistory", CommandType.Text, strSQL, QueryTableDelegate, "VelvovoUserhistory"));
                    return auditTrailDataset;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetUserHistory threw exception", ex);

                    var d = new CustomErrorDetail("GetUserHistory threw exception", ex.Message);

                    throw new Exception(d.ErrorString);
                }
            }
        }

        /// <summary>
        /// Does the same as GetUserHistory but also widens the match by username, and takes the key
        /// as an object.
        /// </summary>
        public override DataSet Query1DataSet(object param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet auditTrailDataset = new DataSet();

                    // Unboxing needs the boxed value to be exactly an Int64; a boxed int here
                    // throws InvalidCastException, and the catch below rewraps it.
                    Int64 userKey = (Int64)param;
                    int SUBJECTTYPE = 7;
                    string strSQL = String.Format("select userkey as {0}, {1} as {2}, velvovo_userhistory.* from velvovo_userhistory where userkey = {3}",
                                            "SubjectKey",
                                            SUBJECTTYPE, "SubjectType",
                                            userKey);

                    // Rows are also matched by lower-cased username, so entries stored under the
                    // name with a different userkey are included. An empty name (no active row in
                    // velvovo_usergroup) leaves only the userkey match.
                    string userName = GetUsername(userKey);
                    if (!String.IsNullOrEmpty(userName))
                    {
                        // Single quotes in the name are doubled, as SQL string literals require,
                        // and the name is lower-cased on both sides of the comparison.
                        strSQL += string.Format(" or lower(username) = N'{0}'", userName.ToLower().Replace("'", "''"));
                    }

                    // The ordering is appended after the optional OR clause so that it stays at
                    // the end of the statement.
                    strSQL += " order by actiondate DESC";

                    auditTrailDataset.Tables.Add(this.TrsGenericConnectCommand1Param<DataTable, String>("Query1DataSet", CommandType.Text, strSQL, QueryTableDelegate, "VelvovoUserhistory"));
                    return auditTrailDataset;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception", ex);

                    var d = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);

                    throw new Exception(d.ErrorString);
                }
            }
        }
        /// <summary>
        /// Looks up the name of the user whose velvovo_usergroup row has IsDeleted = 0 and type =
        /// 1. It returns string.Empty when no row matches or the name is NULL.
        /// </summary>
        private string GetUsername(Int64 userKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetUsername"))
            {
                try
                {
                    // The embedded \r\n and tabs are only whitespace inside the SQL and do not
                    // change the query.
                    String strSQL = 
                        string.Format("select username from velvovo_usergroup where \r\n\t\t\t\t\t\t\tIsDeleted = 0 and type = 1 and userkey = {0}",
                        userKey);

                    var dataTable = this.TrsGenericConnectCommand1Param<DataTable, String>("GetUsername", CommandType.Text, strSQL, QueryTableDelegate, "velvovo_usergroup");

                    if (dataTable.Rows.Count == 0 ||
                        dataTable.Rows[0]["username"] == System.DBNull.Value)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        // When several rows match, only the first row's name is used.
                        return dataTable.Rows[0]["username"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetUsername threw exception", ex);
                    var d = new CustomErrorDetail("GetUsername threw exception", ex.Message);

                    throw new Exception(d.ErrorString);
                }
            }
        }
        /// <summary>
        /// Runs the login/logout report. param0 is "productName;value", where the value is parsed
        /// as a double and used as the window in minutes; param1 and param2 are the from and to
        /// dates.
        /// </summary>
        public override DataTable Query3DataTable(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3DataTable");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataTable"))
            {
                try
                {
                    // Index 0 is the product name and index 1 is the window. A string with no ';'
                    // leaves no index 1, so the access below throws, and the catch rewraps that.
                    string[] l_productNameMaxExpiredDays = ((string)param0).Split(';');
                    DateTime fromDate = (DateTime)param1;
                    DateTime toDate = (DateTime)param2;

                    var dbProvider = GetDbProvider();
                    // For example, "[ALL];1440" selects every product with a 1440-minute (one-day)
                    // window around the dates.
                    string strSQL = GetQueryUserHistoryLogInOutForReportSql(l_productNameMaxExpiredDays[0], fromDate, toDate, Convert.ToDouble(l_productNameMaxExpiredDays[1]));

                    return this.TrsGenericConnectCommand<DataTable>("Query3DataTable", CommandType.Text, strSQL, Query3DataTableDelegate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataTable threw exception: ", ex);

                    var d = new CustomErrorDetail("Query3DataTable threw exception", ex.Message);

                    throw new Exception(d.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs the audit-trail report over both history tables, optionally filtered by action code
        /// and user name, and always filtered by a date range.
        /// </summary>
        public override DataTable Query4DataTable(object param0, object param1, object param2, object param3)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query4DataTable");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTable"))
            {
                try
                {
                    // An action code of 0 means no action filter.
                    int whereClauseActionCode = (int)param0;
                    string userName = (string)param1;
                    DateTime fromDate = (DateTime)param2;
                    DateTime toDate = (DateTime)param3;

                    var dbProvider = GetDbProvider();
                    string strSQL = GetQueryUserHistoryForReportSql();

                    // Starting from GetQueryUserHistoryForReportSql(), clauses are appended in
                    // this order: action, user, dates. The first one added begins with WHERE and
                    // each later one with "and".
                    if (whereClauseActionCode != 0)
                    {
                        // The subquery casts "Action" to VARCHAR, so PostgreSQL gets the code as a
                        // quoted string; the other providers compare it unquoted.
                        if (dbProvider == DbProvider.PostgreSQL)
                            strSQL += String.Format("WHERE ISM_V_AUDITTRAIL.\"Action\" = '{0}' ",
                                whereClauseActionCode);
                        else
                            strSQL += String.Format("WHERE ISM_V_AUDITTRAIL.\"Action\" = {0} ",
                                whereClauseActionCode);
                    }

                    // The text "[ALL]" means every user. Any other name is matched through a "?"
                    // placeholder, which Query4DataTableDelegate binds to userName.
                    if (userName != "[ALL]")
                    {
                        // The base query contains no "WHERE", so this check only finds a WHERE
                        // added by the action filter above. The search is case-sensitive.
                        if (strSQL.IndexOf("WHERE") == -1)
                            strSQL += String.Format("WHERE ISM_V_AUDITTRAIL.\"Action By\" = {0} ", "?");
                        else
                            strSQL += String.Format("and ISM_V_AUDITTRAIL.\"Action By\" = {0} ", "?");
                    }

                    // The dates are written into the SQL as literals by CreateDateString, so "?"
                    // stays the only placeholder.
                    if (fromDate.ToString() != string.Empty)
                    {
                        if (strSQL.IndexOf("WHERE") == -1)
                            strSQL += String.Format("WHERE ISM_V_AUDITTRAIL.ActionDate BETWEEN  {0} AND {1}",
                                CreateDateString(dbProvider, fromDate), CreateDateString(dbProvider, toDate));
                        else
                            strSQL += String.Format("and ISM_V_AUDITTRAIL.ActionDate BETWEEN  {0} AND {1}",
                                CreateDateString(dbProvider, fromDate), CreateDateString(dbProvider, toDate));
                    }

                    // userName is passed on to Query4DataTableDelegate, which adds it as the
                    // command parameter.
                    return this.TrsGenericConnectCommand1Param<DataTable, String>("Query4DataTable", CommandType.Text, strSQL, Query4DataTableDelegate, userName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataTable threw exception: ", ex);

                    var d = new CustomErrorDetail("Query4DataTable threw exception", ex.Message);

                    throw new Exception(d.ErrorString);
                }
            }
        }
        #endregion

        #region Query3DataTable Delegate
        /// <summary>
        /// Runs the login/logout query and names the result table AuditTrailTable.
        /// </summary>
        protected DataTable Query3DataTableDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataTableDelegate"))
            {
                try
                {
                    return QueryTableDelegate(cmd, "AuditTrailTable");

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataTableDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        #region Query4DataTable Delegate
        /// <summary>
        /// Adds the user name as the single positional parameter for the "?" in the Query4DataTable
        /// SQL, then runs the query into a table named AuditTrailTable.
        /// </summary>
        protected DataTable Query4DataTableDelegate(ITrsDbCommand cmd, string userName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTableDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 2000, "UserName").Value = userName;
                    return QueryTableDelegate(cmd, "AuditTrailTable");

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataTableDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion
        
        #region Fill datagrid
        /// <summary>
        /// Builds the base audit-trail SELECT, a UNION of VELVOVO_USERHISTORY and
        /// VELVOVO_JOBQUEUEHISTORY under the alias ISM_V_AUDITTRAIL, ending in a space so callers
        /// can append clauses.
        /// </summary>
        private string GetQueryUserHistoryForReportSql()
        {
            var dbProvider = GetDbProvider();

            // Each column is cast to VARCHAR(2000) so both UNION branches have matching types.
            // UNION also drops rows that are identical in both tables. "Action Date" is an empty
            // placeholder column; the real timestamp comes out as "Action Date DateTime".
            string strSQL = "\tSELECT \r\n" +
                "\t\t\t\t\t\t\t\tCAST('' AS VARCHAR(2000)) \"Action Date\", \r\n" +
                "\t\t\t\t\t\t\t\tISM_V_AUDITTRAIL.ActionDate \"Action Date DateTime\", \r\n" +
                "\t\t\t\t\t\t\t\t\"Action\", \r\n" +
                "\t\t\t\t\t\t\t\t\"Action By\",\r\n" +
                "\t\t\t\t\t\t\t\t\"StringResourceId\",\r\n" +
                "\t\t\t\t\t\t\t\t\"Param0\", \r\n" +
                "\t\t\t\t\t\t\t\t\"Param1\", \r\n" +
                "\t\t\t\t\t\t\t\t\"Param2\", \r\n" +
                "\t\t\t\t\t\t\t\t\"Param3\", \r\n" +
                "\t\t\t\t\t\t\t\t\"Param4\",\r\n" +
                "\t\t\t\t\t\t\t\t\"Param5\" \r\n" +
                "\t\t\t\t\t\t\tFROM \r\n" +
                "\t\t\t\t\t\t\t( \r\n" +
                "\t\t\t\t\t\t\t\tSELECT \r\n" +
                "\t\t\t\t\t\t\t\t\tVELVOVO_USERHISTORY.ActionDate, \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.ActionCode AS VARCHAR(2000)) \"Action\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.UserName AS VARCHAR(2000)) \"Action By\",\r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.StringResourceId AS VARCHAR(2000)) \"StringResourceId\",\r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.Param0 AS VARCHAR(2000)) \"Param0\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.Param1 AS VARCHAR(2000)) \"Param1\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.Param2 AS VARCHAR(2000)) \"Param2\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.Param3 AS VARCHAR(2000)) \"Param3\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.Param4 AS VARCHAR(2000)) \"Param4\",\r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_USERHISTORY.Param5 AS VARCHAR(2000)) \"Param5\" \r\n" +
                "\t\t\t\t\t\t\t\tFROM VELVOVO_USERHISTORY \r\n" +
                "\t\t\t\t\t\t\t\tUNION \r\n" +
                "\t\t\t\t\t\t\t\tSELECT \r\n" +
                "\t\t\t\t\t\t\t\t\tVELVOVO_JOBQUEUEHISTORY.ActionDate, \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.ActionCode AS VARCHAR(2000)) \"Action\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.UserName AS VARCHAR(2000)) \"Action By\",\r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.StringResourceId AS VARCHAR(2000)) \"StringResourceId\",\r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.Param0 AS VARCHAR(2000)) \"Param0\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.Param1 AS VARCHAR(2000)) \"Param1\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.Param2 AS VARCHAR(2000)) \"Param2\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.Param3 AS VARCHAR(2000)) \"Param3\", \r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.Param4 AS VARCHAR(2000)) \"Param4\",\r\n" +
                "\t\t\t\t\t\t\t\t\tCAST(VELVOVO_JOBQUEUEHISTORY.Param5 AS VARCHAR(2000)) \"Param5\" \r\n" +
                "\t\t\t\t\t\t\t\tFROM VELVOVO_JOBQUEUEHISTORY\r\n" +
                "\t\t\t\t\t\t\t)";

            // PostgreSQL folds unquoted names to lower case, so the alias is left unquoted there
            // to match the unquoted ISM_V_AUDITTRAIL references added by Query4DataTable. Other
            // providers get the quoted upper-case form.
            if (dbProvider == DbProvider.PostgreSQL)
            {
                strSQL = String.Concat(strSQL, " ", "ISM_V_AUDITTRAIL", " ");
            }
            else
            {
                strSQL = String.Concat(strSQL, " \"", "ISM_V_AUDITTRAIL", "\" ");
            }

            return strSQL;
        }

        /// <summary>
        /// Builds the login/logout report. For each row with actioncode 6101, it finds the earliest
        /// later row with actioncode 6102 for the same username and param1. It then keeps sessions
        /// that overlap the date range and returns the latest login per user and product.
        /// </summary>
        private string GetQueryUserHistoryLogInOutForReportSql(string productName, DateTime startDate, DateTime endDate, double maxExpiredDays)
        {
            var dbProvider = GetDbProvider();

            string strSQL = "";

            string strSQL01 = "";
            string strSQL02 = "";
            string strSQL03 = "";
            string strSQL04 = "";
            string strSQL05 = "";

            // maxExpiredDays arrives in minutes. PostgreSQL and Oracle convert it to days, while
            // the default provider keeps minutes for DATEADD. For example, 1440 becomes 1 day on
            // PostgreSQL and Oracle but stays 1440 in DATEADD(MINUTE, …).
            TimeSpan timeSpan = TimeSpan.FromMinutes(maxExpiredDays);

            switch (dbProvider)
            {
                case DbProvider.PostgreSQL:
                    // LIMIT 1 (PostgreSQL), the ROWNUM wrapper (Oracle) and TOP 1 (default) each
                    // keep the correlated subquery to its first row, the earliest later timestamp.
                    strSQL02 = " LIMIT 1";
                    // {0} receives a formatted date and {1} a signed offset. With an offset of 1
                    // day, the start bound becomes "(start + INTERVAL '-1 day')" on PostgreSQL and
                    // "(start + -1)" on Oracle.
                    strSQL04 = "({0} + INTERVAL '{1} day')";
                    maxExpiredDays = timeSpan.TotalDays;
                    break;
                    
                case DbProvider.Oracle:
                    strSQL03 = "SELECT * FROM (";
                    strSQL05 = ") WHERE ROWNUM <= 1";
                    strSQL04 = "({0} + {1})";
                    maxExpiredDays = timeSpan.TotalDays;
                    break;

                default:
                    strSQL01 = @"TOP 1 ";
                    // On the default provider the offset stays in minutes; for example, 1440 gives
                    // DATEADD(MINUTE, -1440, start).
                    strSQL04 = "DATEADD(MINUTE, {1}, {0})";
                    break;
            }
            
            // The query ends without a trailing space after the last condition, so each appended
            // clause has to start the join itself, as the AND fragments below do.
            string strSQL0 = $@"SELECT 
                    username,
                    productname,
                    MAX(logintime) as logintime
                FROM 
                (
                    SELECT 
                    login.username,
                    login.param1 AS productname,
                    login.actiondate AS logintime,
                    (
                        {strSQL03}SELECT {strSQL01}logout.actiondate 
                        FROM velvovo_userhistory logout 
                        WHERE logout.username = login.username
                        AND logout.param1 = login.param1
                        AND logout.actioncode = 6102
                        AND logout.actiondate > login.actiondate
                        ORDER BY logout.actiondate ASC{strSQL02}{strSQL05}
                    ) AS logouttime
                    FROM velvovo_userhistory login
                    WHERE login.actioncode = 6101
                    AND (login.param1 NOT IN ('TRS Suite'))";

            strSQL = strSQL0;

            // The text "[ALL]" skips the product filter. Any other name has its single quotes
            // doubled and becomes a literal.
            if (productName != "[ALL]")
            {
                strSQL += $"AND (login.param1 = '{productName?.Replace("'", "''")}') ";
            }

            // The login time is limited to the range widened by the window on both sides.
            // Appending ") audittrail" then closes the derived table opened in strSQL0.
            if (dbProvider == DbProvider.Oracle)
            {
                strSQL += String.Format("AND login.actiondate >= " + strSQL04 + " ", CreateDateString(dbProvider, startDate), -maxExpiredDays);
                strSQL += String.Format("AND login.actiondate <= " + strSQL04 + ") audittrail ", CreateDateString(dbProvider, endDate), maxExpiredDays);
            }
            else
            {   
                strSQL += String.Format("AND login.actiondate >= " + strSQL04 + " ", CreateDateString(dbProvider, startDate), -maxExpiredDays);
                strSQL += String.Format("AND login.actiondate <= " + strSQL04 + ") audittrail ", CreateDateString(dbProvider, endDate), maxExpiredDays); 
            }

            // convertedStartDateStr is built from endDate, and convertedEndDateStr from startDate.
            var convertedStartDateStr = CreateDateString(dbProvider, endDate);
            var convertedEndDateStr = CreateDateString(dbProvider, startDate);

            // A session is kept when its login is on or before endDate. Its logout must be later
            // than both dates, or missing.
            strSQL +=  $"WHERE (logintime <= {convertedStartDateStr}) AND ";
            strSQL +=  $"((logouttime > {convertedEndDateStr} AND logouttime > {convertedStartDateStr}) OR logouttime IS NULL) ";
            // Grouping with MAX(logintime) leaves one row per user and product, holding the latest
            // matching login.
            strSQL +=  $"GROUP BY username, productname ";

            // Oracle's statement is sent without the trailing semicolon that the other providers
            // receive.
            if (dbProvider == DbProvider.Oracle)
            {
                strSQL +=  $"ORDER BY logintime";
            }
            else
            {
                strSQL +=  $"ORDER BY logintime;";
            }
            

            return strSQL;
        }
        #endregion

        /// <summary>
        /// Find and Update both throw NotSupportedException on every call.
        /// </summary>
        public VelvovoUserhistory Find(Int64 param)
        {
            throw new NotSupportedException();
        }

        public Int64? Update(VelvovoUserhistory param)
        {
            throw new NotSupportedException();
        }
    }
}
