/*
 * Reads and writes job process-log rows in velvovo_processlog. Each public method builds SQL text
 * or names a stored procedure, then passes it with one argument to the inherited
 * TrsGenericConnectCommand1Param. That helper calls back into a delegate here or the inherited
 * QueryTableDelegate, which binds the parameters and runs the command. AddNewDelegate and
 * Query3DataSetDelegate log and rethrow the original exception. The public methods log it again
 * and throw a new plain Exception carrying only the CustomErrorDetail text. Several queries add an
 * extra ProcessDate filter only when GetDbProvider reports Oracle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Reflection;
using log4net;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Log entries live in velvovo_processlog. Keys enter SQL text only as Int64 values or through
    /// ToNumberList; other values are bound as positional OLE DB parameters.
    /// </summary>
    public class ProcessLogDBAccess : DBAccess, IProcessLogDBAccess
    {
        /// <summary>
        /// The local logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override String Name { get { return "PROCESSLOG"; } }
        /// <summary>
        /// Binds the insert parameters for spVELVOVOProcessLogInsert on the command supplied by
        /// AddNew, executes it, and returns the key read from the output parameter. OLE DB binds by
        /// position, so the order of the Add calls must match the procedure's parameter order, with
        /// the output key first.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoProcesslog param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // Registered first so it takes the first position; the initial 0 is only a
                    // starting value, and the result is read back after ExecuteNonQuery.
                    IDbDataParameter IDAdded = insertCommand.Parameters.Add("LogKey", OleDbType.BigInt, 0, "LogKey");
                    IDAdded.Direction = ParameterDirection.Output;
                    IDAdded.Value = 0;

                    insertCommand.Parameters.Add("JobKey", OleDbType.BigInt, 0, "JobKey").Value = param.JobKey;
                    insertCommand.Parameters.Add("ItemKey", OleDbType.BigInt, 0, "ItemKey").Value = param.ItemKey;
                    // A null optional key is sent as 0 rather than NULL; SubjectKey and
                    // SubjectType below are handled the same way.
                    insertCommand.Parameters.Add("SubItemKey", OleDbType.BigInt, 0, "SubItemKey").Value = param.SubItemKey ?? 0L;
                    insertCommand.Parameters.Add("ProcessType", OleDbType.Integer, 0, "ProcessType").Value = param.ProcessType.Value;
                    insertCommand.Parameters.Add("ProcessDate", OleDbType.Date, 0, "ProcessDate").Value = param.ProcessDate;
                    insertCommand.Parameters.Add("SubjectKey", OleDbType.BigInt, 0, "SubjectKey").Value = param.SubjectKey ?? 0L;
                    insertCommand.Parameters.Add("SubjectType", OleDbType.Integer, 0, "SubjectType").Value = param.SubjectType ?? 0L;
                    insertCommand.Parameters.Add("ErrorType", OleDbType.Integer, 0, "ErrorType").Value = param.ErrorType;
                    insertCommand.Parameters.Add("StringResourceId", OleDbType.VarWChar, 200, "StringResourceId").Value = param.StringResourceId;
                    // Param0 goes through the inherited AssignValue with DBNull.Value as its third
                    // argument, while Param1 to Param5 below send an empty string when null. Size
                    // -1 is passed for all six long-text parameters.
                    IDbDataParameter pmp0 = insertCommand.Parameters.Add("Param0", OleDbType.LongVarWChar, -1, "Param0");
                    AssignValue(pmp0, param.Param0, DBNull.Value);
                    insertCommand.Parameters.Add("Param1", OleDbType.LongVarWChar, -1, "Param1").Value = param.Param1 == null ? String.Empty : param.Param1;
                    insertCommand.Parameters.Add("Param2", OleDbType.LongVarWChar, -1, "Param2").Value = param.Param2 == null ? String.Empty : param.Param2;
                    insertCommand.Parameters.Add("Param3", OleDbType.LongVarWChar, -1, "Param3").Value = param.Param3 == null ? String.Empty : param.Param3;
                    insertCommand.Parameters.Add("Param4", OleDbType.LongVarWChar, -1, "Param4").Value = param.Param4 == null ? String.Empty : param.Param4;
                    insertCommand.Parameters.Add("Param5", OleDbType.LongVarWChar, -1, "Param5").Value = param.Param5 == null ? String.Empty : param.Param5;
                    // A null or empty LeafID is sent as an empty string.
                    insertCommand.Parameters.Add("LeafID", OleDbType.VarWChar, 200, "LeafID").Value = String.IsNullOrEmpty(param.LeafID) ? String.Empty : param.LeafID;

                    insertCommand.ExecuteNonQuery();

                    // Read only after execution, because ADO.NET fills output parameters once the
                    // command has run; the cast unboxes the value.
                    return (long?)IDAdded.Value;
                }
                catch (Exception e)
                {
                    // A bare throw keeps the original exception and stack for AddNew's catch
                    // block.
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the parameters for the SQL built by Query3DataSet and returns its rows as table
        /// tblProcessLog in a new DataSet. The dictionary must hold JobKey, ProcessDate and
        /// ErrorType; a missing key throws KeyNotFoundException.
        /// </summary>
        protected DataSet Query3DataSetDelegate(ITrsDbCommand queryCommand, IDictionary<String, Object> param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSetDelegate"))
            {
                try
                {
                    DataSet result = new DataSet();
                    // JobKey is added before ProcessDate to match the order of the two leading ?
                    // placeholders.
                    queryCommand.Parameters.Add("JobKey", OleDbType.BigInt, 0, "JobKey").Value = param["JobKey"];
                    queryCommand.Parameters.Add("ProcessDate", OleDbType.Date, 0, "ProcessDate").Value = param["ProcessDate"];

                    Int32 errorType = Convert.ToInt32(param["ErrorType"]);
                    // Mirrors the test in Query3DataSet: the ErrorType placeholder exists only
                    // when the type is not OkButRetrySkip, so both conditions must stay identical
                    // or the parameter count will not match the placeholders.
                    if (errorType != (int)VELTATIA.TRS.Common.Data.Interface.Enums.ErrorType.OkButRetrySkip)
                    {
                        queryCommand.Parameters.Add("ErrorType", OleDbType.Integer, 0, "ErrorType").Value = param["ErrorType"];
                    }
                    DataTable t = QueryTableDelegate(queryCommand, "tblProcessLog");
                    result.Tables.Add(t);
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query3DataSetDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        #region IProcessLogDBAccess Members

        /// <summary>
        /// Inserts one log entry through spVELVOVOProcessLogInsert and returns the new LogKey from
        /// AddNewDelegate. On failure the caller gets a plain Exception whose message is the
        /// CustomErrorDetail text, and the original exception is not attached as an inner
        /// exception.
        /// </summary>
        public long? AddNew(VelvovoProcesslog param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, VelvovoProcesslog>(
                            "AddNew"
                            , CommandType.StoredProcedure
                            , "spVELVOVOProcessLogInsert"
                            , AddNewDelegate
                            , param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        /// <summary>
        /// Shortens a string longer than length by keeping its start and end joined by "..".
        /// Example: "abcdefghij" (10 chars) with length 8 gives cutAfter = 8/2 - 1 = 3 and
        /// cutBefore = 10 - 3 = 7, so the result is "abc..hij". Null, empty or short values come
        /// back unchanged. With length below 2, cutAfter is negative and Substring throws; the
        /// catch logs at debug level and the input is returned.
        /// </summary>
        private String Truncate(String value, int length)
        {
            if (!StringHelper.IsNullOrEmpty(value))
            {
                int valueLen = value.Length;
                if (valueLen > length)
                {
                    // 1) length must be twice as the length of line above
                    // 2) 2 bytes are reserved for "..", so we will have 2 bytes less than length
                    try
                    {
                        // get the place to cut. Round IT DOWN
                        int cutAfter = (length / 2) - 1;

                        // the second half of the string must begin count down cutAfter, of course
                        int cutBefore = valueLen - cutAfter;
                        //cut string 
                        return String.Format("{0}..{1}", value.Substring(0, cutAfter), value.Substring(cutBefore, cutAfter));
                    }
                    catch (Exception e) // don't crash
                    {
                        Log.Debug("Truncate", e);
                        // if above fails, we will return just arg line
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Rewrites a comma-separated key list so it can go into SQL: each part is trimmed, parsed
        /// as Int64 with the invariant culture, and written back. Example: " 12, 7 " becomes
        /// "12,7". A non-numeric or empty part throws FormatException, and an out-of-range one
        /// throws OverflowException. A null or empty input is returned as is.
        /// </summary>
        private static String ToNumberList(String value)
        {
            if (String.IsNullOrEmpty(value)) return value;
            String[] parts = value.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = Int64.Parse(parts[i].Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            return String.Join(",", parts);
        }

        /// <summary>
        /// Returns every log row of one job except those with ErrorType 4, as table PROCESSLOG.
        /// param must be a boxed Int64; a boxed Int32 or any other type throws InvalidCastException
        /// at the unboxing cast.
        /// </summary>
        public override DataSet Query1DataSet(object param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    String queryString = "select * from velvovo_processlog";
                    ArrayList arrayList = new ArrayList();

                    arrayList.Add(String.Format("JobKey = {0}", (Int64)param));
                    // On Oracle only, rows whose ProcessDate formats as all zeros are also
                    // excluded.
                    if (GetDbProvider() == DbProvider.ORACLE)
                        arrayList.Add("TO_CHAR(ProcessDate, 'YYYY MM DD HH24:MI:SS') != '0000 00 00 00:00:00'");
                    arrayList.Add("ErrorType != 4");

                    // The list always holds at least two conditions at this point, so the where
                    // clause is always appended.
                    if (arrayList.Count > 0)
                    {
                        queryString = queryString + " where " + String.Join(" and ", (string[])arrayList.ToArray(typeof(string)));
                    }

                    DataSet result = new DataSet();
                    result.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "Query1DataSet"
                            , System.Data.CommandType.Text
                            , queryString
                            , QueryTableDelegate
                            , "PROCESSLOG"));
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }
        /// <summary>
        /// Returns one job's rows of a single error type. param0 must be a boxed Int64, and param1
        /// a boxed ErrorType or Int32. When param1 is OkButRetrySkip, the call becomes
        /// Query1DataSet(param0), so the type filter is replaced by that method's ErrorType != 4
        /// filter.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    ErrorType errType = (ErrorType)param1;
                    if (errType == ErrorType.OkButRetrySkip)
                        return this.Query1DataSet(param0);

                    String queryString = "select * from velvovo_processlog";
                    ArrayList arrayList = new ArrayList();

                    // Both values are unboxed numbers formatted into the text rather than bound as
                    // parameters.
                    arrayList.Add(String.Format("JobKey = {0} and ErrorType = {1}", (Int64)param0, (Int32)param1));
                    if (GetDbProvider() == DbProvider.ORACLE)
                        arrayList.Add("TO_CHAR(ProcessDate, 'YYYY MM DD HH24:MI:SS') != '0000 00 00 00:00:00'");

                    if (arrayList.Count > 0)
                    {
                        queryString = queryString + " where " + String.Join(" and ", (string[])arrayList.ToArray(typeof(string)));
                    }

                    DataSet result = new DataSet();
                    result.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "Query2DataSet"
                            , System.Data.CommandType.Text
                            , queryString
                            , QueryTableDelegate
                            , "PROCESSLOG"));
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("Query2DataSet threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }
        /// <summary>
        /// Returns one job's rows with ProcessDate strictly after param2, optionally limited to
        /// error type param1. param1 goes through Convert.ToInt32, so any convertible value is
        /// accepted. When it equals OkButRetrySkip, the ErrorType condition and its placeholder are
        /// left out.
        /// </summary>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
            {
                try
                {
                    int errorType = Convert.ToInt32(param1);
                    string queryString = "select * from velvovo_processlog where jobkey = ? and ProcessDate > ?";
                    // Uses the same condition under which Query3DataSetDelegate adds the ErrorType
                    // parameter; the two tests must stay in step.
                    queryString += (errorType != (int)ErrorType.OkButRetrySkip) ? " and ErrorType = ?" : string.Empty;

                    Dictionary<string, Object> inputParams = new Dictionary<string, Object>
                    {
                        { "JobKey", param0 },
                        { "ErrorType", errorType },
                        { "ProcessDate", param2 }
                    };
                    return TrsGenericConnectCommand1Param<DataSet, Dictionary<string, Object>>(
                            "Query3DataSet"
                            , System.Data.CommandType.Text
                            , queryString
                            , Query3DataSetDelegate
                            , inputParams);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query3DataSet threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("Query3DataSet threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        /// <summary>
        /// Lists rows with a non-empty leafid and non-zero errortype for every job in
        /// velvovo_jobqueue whose itemkey equals appID or whose subitemkey is in stringSubID.
        /// Results are sorted by leafid, then by stringresourceid and processdate descending. appID
        /// fills an = comparison and stringSubID an IN list; both pass through ToNumberList first,
        /// so a non-numeric entry throws before any SQL runs.
        /// </summary>
        public override DataSet QueryGetListProcessWithAppID(string appID, string stringSubID)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside QueryGetListProcessWithAppID");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetListProcessWithLeafID"))
            {
                try
                {
                    DataSet dsProcessLog = new DataSet();
                    String sString = "select processdate, errortype, stringresourceid, leafid from velvovo_processlog where jobkey in (select JobKey from velvovo_jobqueue where itemkey = {0} or subitemkey in ({1})) and";
                    // Oracle stores empty strings as NULL, so the is not null test alone is used
                    // there; other providers also exclude an empty leafid.
                    if (GetDbProvider() == DbProvider.ORACLE)
                    {
                        sString += (" leafid is not null");
                    }
                    else
                    {
                        sString += (" leafid != '' and leafid is not null");
                    }
                    sString += " and errortype != 0 order by leafid asc, stringresourceid desc, processdate desc";
                    // Formatting runs after all text is appended; the appended pieces contain no
                    // braces, so only {0} and {1} are replaced.
                    sString = String.Format(sString, ToNumberList(appID), ToNumberList(stringSubID));

                    dsProcessLog.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "QueryGetListProcessWithAppID"
                            , System.Data.CommandType.Text
                            , sString
                            , QueryTableDelegate
                            , "tbProcessLog"));
                    return dsProcessLog;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryGetListProcessWithAppID threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("QueryGetListProcessWithAppID threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        /// <summary>
        /// Sets itemkey and subitemkey on every log row of job jobID, with the three Int64 values
        /// formatted into the text. The command runs through QueryTableDelegate and the returned
        /// table is discarded. The method returns true when no exception occurred and throws
        /// otherwise.
        /// </summary>
        public override Boolean QueryUpdatedProcessLog(Int64 jobID, Int64 appID, Int64 seqID)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryUpdatedProcessLog"))
            {
                try
                {
                    String sString = "update velvovo_processlog set itemkey = {0}, subitemkey = {1} where jobkey = {2}";
                    sString = String.Format(sString, appID, seqID, jobID);

                    TrsGenericConnectCommand1Param<DataTable, string>(
                            "QueryUpdatedProcessLog"
                            , CommandType.Text
                            , sString
                            , QueryTableDelegate
                            , "tbProcessLog");
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryUpdatedProcessLog threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("QueryUpdatedProcessLog threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
                return true;
            }
        }

        /// <summary>
        /// Returns rows with the given leafid and non-zero errortype for jobs whose itemkey equals
        /// appID or whose subitemkey equals subID, newest first. The two keys are formatted into
        /// the text, while leafID is bound to the single ? placeholder by
        /// QueryProcessLogByLeafIDDelegate.
        /// </summary>
        public override DataSet QueryProcessLogByLeafID(Int64 appID, Int64 subID, String leafID)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside QueryProcessLogByLeafID");
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryProcessLogByLeafID"))
            {
                try
                {
                    DataSet dsProcessLog = new DataSet();
                    String sString = "select * from velvovo_processlog where jobkey in (select JobKey from velvovo_jobqueue where itemkey = {0} or subitemkey in ({1})) and leafid = ? and errortype != 0";
                    sString = String.Format(sString, appID, subID);
                    if (GetDbProvider() == DbProvider.ORACLE)
                    {
                        sString += (" and TO_CHAR(ProcessDate, 'YYYY MM DD HH24:MI:SS') != '0000 00 00 00:00:00'");
                    }
                    sString += " order by processdate desc, stringresourceid desc";

                    dsProcessLog.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "QueryProcessLogByLeafID"
                            , System.Data.CommandType.Text
                            , sString
                            , QueryProcessLogByLeafIDDelegate
                            , leafID));
                    return dsProcessLog;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryProcessLogByLeafID threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("QueryProcessLogByLeafID threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }
        /// <summary>
        /// Binds leafID to the only ? placeholder and reads the rows into table tbProcessLog. With
        /// no try/catch here, errors go straight to QueryProcessLogByLeafID's handler.
        /// </summary>
        protected DataTable QueryProcessLogByLeafIDDelegate(ITrsDbCommand queryCommand, String leafID)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryProcessLogByLeafIDDelegate"))
            {
                queryCommand.Parameters.Add("LeafID", OleDbType.VarWChar, 0, "LeafID").Value = leafID;
                return QueryTableDelegate(queryCommand, "tbProcessLog");
            }
        }
        #endregion
    }
}
