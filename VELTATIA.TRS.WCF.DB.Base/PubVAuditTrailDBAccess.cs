/*
 * Reads audit-trail entries from IPUB_V_AUDITTRAIL as one DataTable, filtered by action code, user
 * name and date range. Query4DataTable unboxes its four arguments, appends a clause for each
 * active filter to the SQL text and passes the user name on. Query4DataTableDelegate binds that
 * name to the single ? placeholder only when the same "[ALL]" test shows the placeholder was
 * written. It then reads the rows through QueryTableDelegate.
 */
using System;
using System.Data;
using System.Data.OleDb;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// File Name - PubVAuditTrailDBAccess.cs
    /// Namespace - VELTATIA.TRS.WCF.DB.Base
    /// Class Name - PubVAuditTrailDBAccess.
    /// </summary>
    public class PubVAuditTrailDBAccess : DBAccess, IPubVAuditTrailDBAccess
    {
        //log object instantiation.
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        override public string Name
        {
            // Constant name returned through the DBAccess.Name override.
            get { return "PUBVAUDITTRAIL"; }
        }

        /// <summary>
        /// Enter the new object into the repository.  Once saved, subsequent calls to Find should return the newly saved object.
        /// </summary>
        /// <param name="param">The audit trail entry.</param>
        /// <returns>
        /// A long or null
        /// </returns>
        /// <exception cref="NotImplementedException"></exception>
        public long? AddNew(IpubVAudittrail param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        /// <param name="param">The Key.</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds the specified object by using the primary key.
        /// </summary>
        /// <param name="param">The Key.</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public IpubVAudittrail Find(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Update the object.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public long? Update(IpubVAudittrail param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Excutes a query using command and DataTable result.
        /// </summary>
        /// <param name="param0">The param0.</param>
        /// <param name="param1">The param1.</param>
        /// <returns></returns>
        override public DataTable Query4DataTable(object param0, object param1, object param2, object param3)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query4DataTable");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTable"))
            {
                try
                {
                    // The four arguments must be a boxed int, a string and two DateTime values, in
                    // that order. Any other type throws InvalidCastException, which is wrapped
                    // like every other failure.
                    int actionCode = (int)param0;
                    string userName = (string)param1;
                    DateTime fromDate = (DateTime)param2;
                    DateTime toDate = (DateTime)param3;
                    // The provider is read once and used by CreateDateString for both date
                    // literals below.
                    DbProvider dbProvder = GetDbProvider();
                    // Every column except the raw ActionDate is cast to VARCHAR(2000) and given a
                    // display alias. "Action Date" is an empty string column, while the real
                    // timestamp comes back as "Action Date DateTime". The text ends in a space so
                    // a WHERE clause can follow directly.
                    string sqlCommand = @"SELECT CAST('' AS VARCHAR(2000)) ""Action Date"", IPUB_V_AUDITTRAIL.ActionDate ""Action Date DateTime"", CAST(IPUB_V_AUDITTRAIL.ActionCode AS VARCHAR(2000)) ""Action"", CAST(IPUB_V_AUDITTRAIL.VolumeName AS VARCHAR(2000)) ""Volume"", CAST(IPUB_V_AUDITTRAIL.PublicationName AS VARCHAR(2000)) ""Publication"", CAST(IPUB_V_AUDITTRAIL.UserName AS VARCHAR(2000)) ""Action By"",CAST(IPUB_V_AUDITTRAIL.StringResourceId AS VARCHAR(2000)) ""StringResourceId"", CAST(IPUB_V_AUDITTRAIL.Param0 AS VARCHAR(2000)) ""Param0"", CAST(IPUB_V_AUDITTRAIL.Param1 AS VARCHAR(2000)) ""Param1"", CAST(IPUB_V_AUDITTRAIL.Param2 AS VARCHAR(2000)) ""Param2"", CAST(IPUB_V_AUDITTRAIL.Param3 AS VARCHAR(2000)) ""Param3"", CAST(IPUB_V_AUDITTRAIL.Param4 AS VARCHAR(2000)) ""Param4"",CAST(IPUB_V_AUDITTRAIL.Param5 AS VARCHAR(2000)) ""Param5"" FROM IPUB_V_AUDITTRAIL ";

                    // An action code of 0 turns off the action filter; any other integer is
                    // formatted straight into the text.
                    if (actionCode != 0)
                        sqlCommand += string.Format("WHERE IPUB_V_AUDITTRAIL.ActionCode = {0} ", actionCode);

                    // "[ALL]" turns off the user filter. Any other name is sent through the ?
                    // placeholder instead of being written into the SQL.
                    if (userName != "[ALL]")
                    {
                        // The first filter opens with WHERE and later ones with "and". The base
                        // SELECT contains no "WHERE", so this test sees only clauses appended
                        // here. Each clause ends in a space so the next one joins cleanly.
                        if (sqlCommand.IndexOf("WHERE") == -1)
                            sqlCommand += "WHERE IPUB_V_AUDITTRAIL.UserName = ? ";
                        else
                            sqlCommand += "and IPUB_V_AUDITTRAIL.UserName = ? ";
                    }

                    if (fromDate.ToString() != string.Empty)
                    {
                        // BETWEEN includes both ends. For example, action 3 with user "[ALL]"
                        // gives "... FROM IPUB_V_AUDITTRAIL WHERE IPUB_V_AUDITTRAIL.ActionCode = 3
                        // and IPUB_V_AUDITTRAIL.ActionDate BETWEEN", followed by the two
                        // CreateDateString literals.
                        if (sqlCommand.IndexOf("WHERE") == -1)
                            sqlCommand += string.Format("WHERE IPUB_V_AUDITTRAIL.ActionDate BETWEEN  {0} AND {1}", CreateDateString(dbProvder, fromDate), CreateDateString(dbProvder, toDate));
                        else
                            sqlCommand += string.Format("and IPUB_V_AUDITTRAIL.ActionDate BETWEEN  {0} AND {1}", CreateDateString(dbProvder, fromDate), CreateDateString(dbProvder, toDate));
                    }

                    // userName is passed on so the delegate can repeat the "[ALL]" test and bind
                    // the placeholder when it was written.
                    return (TrsGenericConnectCommand1Param("Query4DataTable", CommandType.Text, sqlCommand, Query4DataTableDelegate, userName));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataTable threw exception: ", ex);
                    CustomErrorDetail custError = new CustomErrorDetail("Query4DataTable threw exception", ex.Message);
                    throw new Exception(custError.ErrorString);
                }
            }
        }
        /// <summary>
        /// Query4s the data table delegate.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        private DataTable Query4DataTableDelegate(ITrsDbCommand cmd, string userName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query4DataTableDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataTableDelegate"))
            {
                try
                {
                    //UserName
                    if (userName != "[ALL]")
                    {
                        // Added under the same condition that put ? into the text, so the command
                        // has zero or one parameter to match zero or one placeholder. The name is
                        // bound as VarWChar with size 200.
                        cmd.Parameters.Add("UserName", OleDbType.VarWChar, 200, "UserName").Value = userName;
                    }

                    // Runs the command through QueryTableDelegate with "AuditTrailTable" as its
                    // second argument and returns that table as the result.
                    DataTable dataTable = QueryTableDelegate(cmd, "AuditTrailTable");
                    return dataTable;
                }
                catch (Exception ex)
                {
                    // Logged and rethrown unchanged; Query4DataTable does the wrapping into
                    // CustomErrorDetail text.
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataTableDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
    }
}
