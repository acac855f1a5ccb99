/*
 * Reads two kinds of audit data into DataTables. The first is audit trail rows from the
 * ECTD_V_AUDITTRAIL view, filtered by action code, user and date range. The second is application
 * and submission history actions, filtered by a list of action codes and a date range. Each query
 * method builds SQL text for the current provider and hands it to a DBAccess runner together with
 * a delegate, which binds any parameter and passes the command to QueryTableDelegate.
 * Query4DataTable binds at most the user name. Query3DataTable binds nothing, because it parses
 * its action codes as numbers and writes them into the text.
 */
using System;
using System.Globalization;
using System.Linq;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data;
using System.Data.OleDb;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Base
{
	/// <summary>
	/// Inherits provider detection, date literal building and command running from DBAccess.
	/// </summary>
	public class EctdVAuditTrailDBAccess : DBAccess, IEctdVAuditTrailDBAccess
	{
		/// <summary>
		/// One logger per class, keyed by the declaring type found through reflection.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public override string Name
		{
			get { return "ECTDVAUDITTRAIL"; }
		}


        #region IRepository Members

        public long? AddNew(EctdVAudittrail param)
          {
            throw new NotImplementedException();
          }


        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

        public EctdVAudittrail Find(long param)
        {
            throw new NotImplementedException();
        }


        public long? Update(EctdVAudittrail param)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region DBAccess Methods

        /// <summary>
        /// param0 is the action code as int, where 0 means every action, and param1 is a user or
        /// "[ALL]". param2 and param3 are the start and end DateTime. A value of the wrong type
        /// fails its cast and ends in the catch below.
        /// </summary>
        public override DataTable Query4DataTable(object param0, object param1, object param2, object param3)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query4DataTable");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTable"))
            {
                try
                {
                    var actionFilter = (int)param0;
                    var userFilter = (string)param1;
                    var startTime = (DateTime)param2;
                    var endTime = (DateTime)param3;

                    DbProvider oDbt = GetDbProvider();

                    // ActionCode is cast to an unbounded text type whose spelling depends on the
                    // provider: VARCHAR(MAX) by default, TO_CLOB on Oracle and TEXT on PostgreSQL.
                    // The other columns use VARCHAR(2000) on every provider.
                    string actionCodeText = "CAST(ECTD_V_AUDITTRAIL.ActionCode AS VARCHAR(MAX))";
                    if (oDbt == DbProvider.Oracle)
                    {
                        actionCodeText = "TO_CLOB(ECTD_V_AUDITTRAIL.ActionCode)";
                    }
                    else if(oDbt == DbProvider.PostgreSql)
                    {
                        actionCodeText = "CAST(ECTD_V_AUDITTRAIL.ActionCode AS TEXT)";
                    }

                    // Uses the same aliases as the node history query except that there is no File
                    // Path. An empty 'Action Date' text column sits beside the raw ActionDate.
                    var strSQL = "SELECT " +
                    "CAST('' AS VARCHAR(2000)) \"Action Date\", " +
                    "ECTD_V_AUDITTRAIL.ActionDate" +
                    " \"Action Date DateTime\", " + 
                    actionCodeText +
                    $" \"Action\", " +
                    $"CAST(ECTD_V_AUDITTRAIL.SequenceNumber AS VARCHAR(2000)) " +
                    $"\"Sequence\", " +
                    $"CAST(ECTD_V_AUDITTRAIL.ApplicationName AS VARCHAR(2000)) " +
                    $"\"Application\", " +
                   $"CAST(ECTD_V_AUDITTRAIL.UserName AS VARCHAR(2000))" +
                    $" \"Action By\"," +
                    $"CAST(ECTD_V_AUDITTRAIL.StringResourceId AS VARCHAR(2000))" +
                    $" \"StringResourceId\", " +
                    $"CAST(ECTD_V_AUDITTRAIL.Param0 AS VARCHAR(2000)) " +
                    $"\"Param0\", " +
                    $"CAST(ECTD_V_AUDITTRAIL.Param1 AS VARCHAR(2000)) " +
                    $"\"Param1\", " +
                    $"CAST(ECTD_V_AUDITTRAIL.Param2 AS VARCHAR(2000)) " +
                    $"\"Param2\", " +
                    $"CAST(ECTD_V_AUDITTRAIL.Param3 AS VARCHAR(2000)) " +
                    $"\"Param3\", " +
                    $"CAST(ECTD_V_AUDITTRAIL.Param4 AS VARCHAR(2000)) " +
                    $"\"Param4\"," +
                    $"CAST(ECTD_V_AUDITTRAIL.Param5 AS VARCHAR(2000)) " +
                    $"\"Param5\" " +
                    "FROM ECTD_V_AUDITTRAIL ";

                    // The integer code goes straight into the text and opens the WHERE clause when
                    // non-zero.
                    if (actionFilter != 0)
                    {
                        strSQL += $"WHERE ECTD_V_AUDITTRAIL.ActionCode = {actionFilter} ";
                    }

                    // An empty value means no user parameter, because the delegate binds only a
                    // non-empty string.
                    string parm = string.Empty;

                    // Joins with 'and' when an action code already opened the WHERE clause.
                    // Example: actionFilter 4 and userFilter "u1" give WHERE ActionCode = 4 and
                    // UserName = ? with parm "u1".
                    if (userFilter != "[ALL]")
                    {
                        parm = userFilter;

                        if (strSQL.IndexOf("WHERE") == -1)
                            strSQL += "WHERE ECTD_V_AUDITTRAIL.UserName = ? ";
                        else
                            strSQL += "and ECTD_V_AUDITTRAIL.UserName = ? ";
                    }
                    // Dates.....
                    if (startTime.ToString() != string.Empty)
                    {
                        // DateTime.ToString() is never empty, so the inclusive date range is
                        // always added, either as the first WHERE condition or joined with 'and'.
                        if (strSQL.IndexOf("WHERE") == -1)

                            strSQL += $"WHERE ECTD_V_AUDITTRAIL.ActionDate BETWEEN  {CreateDateString(oDbt, startTime)} AND {CreateDateString(oDbt, endTime)} ";
                        else
                            strSQL += $"and ECTD_V_AUDITTRAIL.ActionDate BETWEEN  {CreateDateString(oDbt, startTime)} AND {CreateDateString(oDbt, endTime)} ";
                    }


                    // return the table....
                    return base.TrsGenericConnectCommand1Param<DataTable, string>(
                        "Query4DataTable",
                        CommandType.Text,
                        strSQL,
                        Query4DataTableDelegate,
                        parm);

                }
                catch (Exception ex)
                {
                    // The failure is logged with its stack, and callers get a plain Exception
                    // holding only the error string.
                    if (Log.IsErrorEnabled) Log.Error("Query4DataTable threw exception: ", ex);
                    var error = new CustomErrorDetail("Query4DataTable threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }

        }



        /// <summary>
        /// Adds the user filter value if it is set and returns the audit trail
        /// records in a populated table.
        /// </summary>
        /// <param name="cmd">the prepared command</param>
        /// <param name="param">the user filter value</param>
        public DataTable Query4DataTableDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query4DataTableDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTableDelegate"))
            {
                try
                {

                    // Binds the single '?' placeholder. Without a user filter Query4DataTable
                    // passes an empty string and writes no placeholder, so nothing is added.
                    if (!string.IsNullOrEmpty(param))
                    {
                        cmd.Parameters.Add("UserName", OleDbType.VarWChar, 200, "UserName").Value = param;
                    }

                    // Hands the command to the base QueryTableDelegate under the table name
                    // AuditTrailTable.
                    var dtNodeHistory = QueryTableDelegate(cmd, "AuditTrailTable");

                    // Return the recordset...
                    return dtNodeHistory;

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query4DataTableDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
        }


        /// <summary>
        /// param0 is a comma-separated list of action codes, and param1 and param2 are the
        /// inclusive date bounds. It returns application-level and submission-level history actions
        /// together in one table.
        /// </summary>
        public override DataTable Query3DataTable(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query3ArrayList");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTable"))
            {
                try
                {
                    var actionFilter = (string)param0;
                    var startTime = (DateTime)param1;
                    var endTime = (DateTime)param2;

                    DbProvider oDbt = GetDbProvider();

                    var startDate = CreateDateString(oDbt, startTime); 
                    var endDate = CreateDateString(oDbt, endTime);

                    // Starts with AND because it follows the ActionCode IN (...) condition of the
                    // outer query.
                    var strCmd = $" AND ActionDate BETWEEN {startDate} AND {endDate}";

                    // Splitting on commas, dropping empty entries, trimming and reparsing each
                    // code as a long lets only invariant-culture numbers reach the SQL text. A
                    // non-numeric or out-of-range code throws and ends in the catch. Example: " 3,
                    // 7,,12" becomes "3,7,12".
                    var actionCodes = string.Join(",", (actionFilter ?? string.Empty)
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(code => long.Parse(code.Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));

                    // The inner UNION merges application history, where the sequence is the text
                    // 'N/A', with submission history, where the sequence is cast to VARCHAR(10).
                    // Both halves are joined to ECTD_APPLICATION for name and key, so both yield a
                    // text SequenceNumber column, and UNION drops duplicate rows. As the derived
                    // table Temp, the outer WHERE filters both halves by action code and date at
                    // once.
                    var strSQL = @"SELECT *
                                    FROM (SELECT ActionCode, ActionDate, 'N/A' AS SequenceNumber, ApplicationName, ECTD_APPLICATION.ApplicationKey
											FROM  ECTD_APPLICATIONHISTORY, ECTD_APPLICATION
											WHERE ECTD_APPLICATIONHISTORY.ApplicationKey = ECTD_APPLICATION.ApplicationKey 
											UNION						
											SELECT ActionCode,  ActionDate, CAST(SequenceNumber AS VARCHAR(10)) AS SequenceNumber, ApplicationName, ECTD_APPLICATION.ApplicationKey
											FROM ECTD_SUBMISSIONHISTORY, ECTD_SUBMISSION, ECTD_APPLICATION
											WHERE ECTD_SUBMISSIONHISTORY.SubmissionKey = ECTD_SUBMISSION.SubmissionKey 
													AND ECTD_SUBMISSION.ApplicationKey = ECTD_APPLICATION.ApplicationKey
		                                    ) Temp
                                    WHERE ActionCode IN(" + actionCodes + ") " + strCmd;


                    // return the table....
                    return base.TrsGenericConnectCommand<DataTable>(
                        "Query2DataTable",
                        CommandType.Text,
                        strSQL,
                        DelegateSubmissionByMonth);

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataTable threw exception: ", ex);
                    // The caller gets a plain Exception holding only the error string; the
                    // original is logged just above.
                    var error = new CustomErrorDetail("Query2DataTable threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }

        }



        /// <summary>
        /// Returns the application and submission actions in a populated table.
        /// </summary>
        /// <param name="cmd">the prepared command</param>
        public DataTable DelegateSubmissionByMonth(ITrsDbCommand cmd)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query4DataTableDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTableDelegate"))
            {
                try
                {
                    // There are no parameters to bind, so the command goes straight to
                    // QueryTableDelegate under the table name SubmissionByMonthTable.
                    var dtNodeHistory = QueryTableDelegate(cmd, "SubmissionByMonthTable");

                    // Return the recordset...
                    return dtNodeHistory;

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query4DataTableDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
        }

        #endregion


    }
}
