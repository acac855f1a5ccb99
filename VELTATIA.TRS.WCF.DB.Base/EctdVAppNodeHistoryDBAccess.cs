/*
 * Reads node history rows from the ECTD_V_APPNODEHISTORY view into a DataTable, filtered by action
 * code, user, application, sequence and an action date range. Query6DataTable builds the SELECT
 * text, using NVARCHAR casts on SQL Server and VARCHAR on other providers, and appends each active
 * filter. It collects the user, application and sequence values into a three-slot array. The base
 * TrsGenericConnectCommand1Param then runs the text with Query6DataTableDelegate, which binds the
 * non-null slots as OleDb parameters in the same order as the '?' placeholders.
 */
using System;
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
	/// Inherits the provider lookup, date literal building and command running used below from
	/// DBAccess.
	/// </summary>
	public class EctdVAppNodeHistoryDBAccess : DBAccess, IEctdVAppNodeHistoryDBAccess
	{
		/// <summary>
		/// One logger per class, keyed by the declaring type found through reflection.
		/// </summary>
		private static readonly log4net.ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public override string Name
		{
			get { return "ECTDVAPPNODEHISTORY"; }
		}

        #region IRepository Members

        public long? AddNew(EctdVAppnodehistory param)
          {
            throw new NotImplementedException();
          }


        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

        public EctdVAppnodehistory Find(long param)
        {
            throw new NotImplementedException();
        }


        public long? Update(EctdVAppnodehistory param)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region DBAccess Methods....


        /// <summary>
        /// Expects param0 application, param1 action code as int, param2 sequence, param3 user, and
        /// param4 and param5 start and end DateTime. A value of another type, or null for the int
        /// or DateTime, makes its cast throw, and the catch below ends it. The string filters use
        /// "[ALL]" to mean no filter, and action code 0 means every action.
        /// </summary>
        public override DataTable Query6DataTable(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query6DataTable");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query6DataTable"))
            {
                try
                {
                    var param = (string)param0;
                    var actionFilter = (int)param1;
                    var seqFilter = (string)param2;
                    var userFilter = (string)param3;
                    var startTime = (DateTime)param4;
                    var endTime = (DateTime)param5;

                    // The provider decides the column casts below and how CreateDateString renders
                    // the date bounds.
                    DbProvider oDbt = base.GetDbProvider();

                    // Default text for providers other than SQL Server casts every text column to
                    // VARCHAR(2000) and adds an empty 'Action Date' column beside the raw
                    // ActionDate returned as 'Action Date DateTime'. The trailing space after FROM
                    // keeps any appended clause apart.
                    var strSQL = "SELECT " +
                    "CAST('' AS VARCHAR(2000)) \"Action Date\"," +
                    "ECTD_V_APPNODEHISTORY.ActionDate " +
                    " \"Action Date DateTime\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.ActionCode AS VARCHAR(2000))" +
                    " \"Action\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.UserName AS VARCHAR(2000))" +
                    " \"Action By\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.XlinkHref AS VARCHAR(2000))" +
                    " \"File Path\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.SequenceNumber AS VARCHAR(2000))" +
                    " \"Sequence\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.StringResourceId AS VARCHAR(2000))" +
                    " \"StringResourceId\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.ApplicationName AS VARCHAR(2000))" +
                    " \"Application\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.Param0 AS VARCHAR(2000)) \"Param0\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.Param1 AS VARCHAR(2000)) \"Param1\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.Param2 AS VARCHAR(2000)) \"Param2\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.Param3 AS VARCHAR(2000)) \"Param3\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.Param4 AS VARCHAR(2000)) \"Param4\"," +
                    "CAST(ECTD_V_APPNODEHISTORY.Param5 AS VARCHAR(2000)) \"Param5\" " +
                    "FROM ECTD_V_APPNODEHISTORY ";

                    // Same column list and aliases, but user, application and Param0 to Param5 are
                    // cast to NVARCHAR, which keeps Unicode text. Action code, path, sequence and
                    // resource id stay VARCHAR.
                    if (oDbt == DbProvider.SqlServer)
                    {
                        strSQL = "SELECT " +
                        "CAST('' AS VARCHAR(2000)) \"Action Date\"," +
                        "ECTD_V_APPNODEHISTORY.ActionDate " +
                        " \"Action Date DateTime\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.ActionCode AS VARCHAR(2000))" +
                        " \"Action\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.UserName AS NVARCHAR(2000))" +
                        " \"Action By\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.XlinkHref AS VARCHAR(2000))" +
                        " \"File Path\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.SequenceNumber AS VARCHAR(2000))" +
                        " \"Sequence\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.StringResourceId AS VARCHAR(2000))" +
                        " \"StringResourceId\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.ApplicationName AS NVARCHAR(2000))" +
                        " \"Application\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.Param0 AS NVARCHAR(2000)) \"Param0\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.Param1 AS NVARCHAR(2000)) \"Param1\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.Param2 AS NVARCHAR(2000)) \"Param2\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.Param3 AS NVARCHAR(2000)) \"Param3\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.Param4 AS NVARCHAR(2000)) \"Param4\"," +
                        "CAST(ECTD_V_APPNODEHISTORY.Param5 AS NVARCHAR(2000)) \"Param5\" " +
                        "FROM ECTD_V_APPNODEHISTORY ";
                    }

                    // Slot 0 is user, 1 is application and 2 is sequence, and a slot stays null
                    // when its filter is "[ALL]". OleDb binds '?' by position, so the clauses
                    // below must be appended in the same order the delegate adds parameters.
                    string[] parms = new string[3];

                    // The action code is an int, so it is written into the text directly; when
                    // non-zero it opens the WHERE clause.
                    if (actionFilter != 0)
                    {
                        strSQL += $"WHERE ECTD_V_APPNODEHISTORY.ActionCode = {actionFilter} ";
                    }

                    // Each later filter looks for WHERE to choose between opening the clause and
                    // joining with 'and'. Example: actionFilter 5, user "[ALL]", application "A1"
                    // and sequence "2" give WHERE ActionCode = 5 and ApplicationName = ? and
                    // SequenceNumber = ?, with parms {null, "A1", "2"}.
                    if (userFilter != "[ALL]")
                    {
                        parms[0] = userFilter;

                        if (strSQL.IndexOf("WHERE") == -1)
                            strSQL += "WHERE ECTD_V_APPNODEHISTORY.UserName = ? ";
                        else
                            strSQL += "and ECTD_V_APPNODEHISTORY.UserName = ? ";
                    }

                    if (param != "[ALL]")
                    {
                        parms[1] = param;

                        if (strSQL.IndexOf("WHERE") == -1)
                            strSQL += "WHERE ECTD_V_APPNODEHISTORY.ApplicationName = ? ";
                        else
                            strSQL += "and ECTD_V_APPNODEHISTORY.ApplicationName = ? ";
                    }

                    // The sequence travels as text here and is converted to a 64-bit number in the
                    // delegate.
                    if (seqFilter != "[ALL]")
                    {
                        parms[2] = seqFilter;

                        if (strSQL.IndexOf("WHERE") == -1)
                            strSQL += "WHERE ECTD_V_APPNODEHISTORY.SequenceNumber = ? ";
                        else
                            strSQL += "and ECTD_V_APPNODEHISTORY.SequenceNumber = ? ";
                    }


                    // Dates.....
                    if (startTime.ToString() != string.Empty)
                    {
                        // DateTime.ToString() never returns an empty string, so the BETWEEN range
                        // is appended on every call, with both bounds inclusive and rendered by
                        // CreateDateString for the current provider.
                        if (strSQL.IndexOf("WHERE") == -1)
                            strSQL += $"WHERE ECTD_V_APPNODEHISTORY.ActionDate BETWEEN {CreateDateString(oDbt, startTime)} AND {CreateDateString(oDbt, endTime)}";
                        else
                            strSQL += $"And ECTD_V_APPNODEHISTORY.ActionDate BETWEEN {CreateDateString(oDbt, startTime)} AND {CreateDateString(oDbt, endTime)} ";
                    }


                    // return the table....
                    return base.TrsGenericConnectCommand1Param<DataTable, string[]>(
                        "Query6DataTable",
                        CommandType.Text,
                        strSQL,
                        Query6DataTableDelegate,
                        parms);

                }
                catch (Exception ex)
                {
                    // The original exception is logged with its stack here. Callers receive a new
                    // Exception carrying only CustomErrorDetail's error string, with no inner
                    // exception.
                    if (Log.IsErrorEnabled) Log.Error("Query6DataTable threw exception: ", ex);
                    var error = new CustomErrorDetail("Query6DataTable threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }

        }



        /// <summary>
        /// Adds the user, application and sequence filter values that are set
        /// and returns the node history records in a populated table.
        /// </summary>
        /// <param name="cmd">the prepared command</param>
        /// <param name="param">the user, application and sequence filter values</param>
        public DataTable Query6DataTableDelegate(ITrsDbCommand cmd, string[] param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query6DataTableDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query6DataTableDelegate"))
            {
                try
                {
                    // Add the paramater value;
                    if (param[0] != null)
                    {
                        // Parameters are added in user, application, sequence order to match the
                        // placeholders. A null slot is skipped because Query6DataTable left out
                        // that clause too, so the counts stay equal. Text values are declared with
                        // size 200.
                        cmd.Parameters.Add("UserName", OleDbType.VarWChar, 200, "UserName").Value = param[0];
                    }
                    if (param[1] != null)
                    {
                        cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param[1];
                    }

                    if (param[2] != null)
                    {
                        // Convert.ToInt64 throws FormatException for non-numeric text and
                        // OverflowException beyond the long range. The catch below logs the
                        // exception and rethrows it.
                        cmd.Parameters.Add("SequenceNumber", OleDbType.BigInt, 0, "SequenceNumber").Value = Convert.ToInt64(param[2]);
                    }

                    // Hands the bound command to the base QueryTableDelegate under the table name
                    // NodeHistoryTable.
                    var dtNodeHistory = QueryTableDelegate(cmd, "NodeHistoryTable");

                    // Return the recordset...
                    return dtNodeHistory;

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query6DataTableDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }
        }

        #endregion

    }
}
