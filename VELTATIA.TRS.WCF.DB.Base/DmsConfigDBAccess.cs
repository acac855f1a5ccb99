/*
 * Reads and writes rows of the LM_DMSCONFIG table through stored procedures and text queries.
 * AddNew and Update stamp ActionDate with the current local time. They then pass a procedure name
 * and one of the protected delegates to the inherited TrsGenericConnectCommand1Param, which calls
 * the delegate back with a command to fill with parameters and run. Query3DataSet picks a SELECT
 * by its first argument and returns a DataSet holding one result table. Each method except Name
 * runs inside a database timer. The delegates log and rethrow errors, while the public methods
 * replace any exception with a new one built from CustomErrorDetail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
    {
    public class DmsConfigDBAccess : DBAccess, IDmsConfigDBAccess
        {
        /// <summary>
        /// Fixed identifier this class reports through the overridden Name member.
        /// </summary>
        public override string Name
            {
            get { return "DMSCONFIG"; }
            }

        /// <summary>
        /// Runs prLMDmsConfigInsert and returns the key the procedure writes into the output
        /// parameter DmsConfigKey. That value is only read after ExecuteNonQuery has finished.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, LmDmsconfig param)
            {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
                {
                try
                    {
                    // Size 0 is passed for the BigInt parameters, whose size is fixed by type. The
                    // VarWChar sizes of 40, 100 and 500 cap the text lengths.
                    var dmsLockKeyParam = insertCommand.Parameters.Add("DmsConfigKey", OleDbType.BigInt, 0, "DmsConfigKey");
                    dmsLockKeyParam.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("ApplicationName", OleDbType.VarWChar, 40, "ApplicationName").Value = param.Applicationname;
                    insertCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = param.Dmsrenditionkey;
                    insertCommand.Parameters.Add("UserID", OleDbType.VarWChar, 100, "UserID").Value = param.Userid;
                    insertCommand.Parameters.Add("ValueName", OleDbType.VarWChar, 500, "ValueName").Value = param.Valuename;
                    insertCommand.Parameters.Add("StringValue", OleDbType.VarWChar, 500, "StringValue").Value = param.Stringvalue;
                    insertCommand.Parameters.Add("ActionDate", OleDbType.Date, 0, "ActionDate").Value = param.Actiondate;
                    insertCommand.ExecuteNonQuery();
                    // The boxed value must be a long or null for this cast to succeed. Any other
                    // value, such as DBNull, throws InvalidCastException, which the catch below
                    // logs and rethrows.
                    return (long?)dmsLockKeyParam.Value;
                    }
                catch (Exception ex)
                    {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                    }
                }
            }

        /// <summary>
        /// Runs prLMDmsConfigUpdate. What comes back depends on the provider: on PostgreSQL it is
        /// the DmsRenditionKey value the procedure writes back. On other providers it is the
        /// affected-row count from ExecuteNonQuery, widened from int.
        /// </summary>
        protected System.Int64? UpdateDelegate(ITrsDbCommand updateCommand, LmDmsconfig param)
            {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
                {
                try
                    {
                    var dbProvider = GetDbProvider();
                    // Only on PostgreSQL is DmsRenditionKey bound as InputOutput, so the procedure
                    // can return a value through it. The other parameters are the same in both
                    // branches.
                    if (dbProvider == DbProvider.Postgresql)
                        {
                        updateCommand.Parameters.Add("ApplicationName", OleDbType.VarWChar, 40, "ApplicationName").Value = param.Applicationname;
                        var spDmsRenditionKeyParam = updateCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey");
                        spDmsRenditionKeyParam.Direction = ParameterDirection.InputOutput;
                        spDmsRenditionKeyParam.Value = param.Dmsrenditionkey;
                        updateCommand.Parameters.Add("UserID", OleDbType.VarWChar, 100, "UserID").Value = param.Userid;
                        updateCommand.Parameters.Add("ValueName", OleDbType.VarWChar, 500, "ValueName").Value = param.Valuename;
                        updateCommand.Parameters.Add("StringValue", OleDbType.VarWChar, 500, "StringValue").Value = param.Stringvalue;
                        updateCommand.Parameters.Add("ActionDate", OleDbType.Date, 500, "ActionDate").Value = param.Actiondate;
                        updateCommand.ExecuteNonQuery();
                        // The cast needs a boxed long or null; for example, a written-back 17 is
                        // returned as 17.
                        return (long?)spDmsRenditionKeyParam.Value;
                        }
                    else
                        {
                        updateCommand.Parameters.Add("ApplicationName", OleDbType.VarWChar, 40, "ApplicationName").Value = param.Applicationname;
                        updateCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = param.Dmsrenditionkey;
                        updateCommand.Parameters.Add("UserID", OleDbType.VarWChar, 100, "UserID").Value = param.Userid;
                        updateCommand.Parameters.Add("ValueName", OleDbType.VarWChar, 500, "ValueName").Value = param.Valuename;
                        updateCommand.Parameters.Add("StringValue", OleDbType.VarWChar, 500, "StringValue").Value = param.Stringvalue;
                        updateCommand.Parameters.Add("ActionDate", OleDbType.Date, 500, "ActionDate").Value = param.Actiondate;

                        // Returns the count of rows affected, for example 1 when one row matched,
                        // rather than a key.
                        return updateCommand.ExecuteNonQuery(); 
                        }
                    }
                catch (Exception ex)
                    {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                    }
                }
            }

        /// <summary>
        /// Runs a text query that has one ? placeholder, binding valueName to it. The whole reader
        /// is loaded into a DataTable named LmDmsconfig, and that table is the result.
        /// </summary>
        protected DataTable QueryDmsLockInfoDelegate(ITrsDbCommand cmd, string valueName)
            {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryDmsLockInfoDelegate"))
                {
                try
                    {
                    cmd.Parameters.Add("ValueName", OleDbType.VarWChar, 500, "ValueName").Value = valueName;
                    var reader = cmd.ExecuteReader();
                    var table = new DataTable("LmDmsconfig");
                    table.Load(reader);
                    return table;
                    }
                catch (Exception ex)
                    {
                    if (Log.IsErrorEnabled) Log.Error("QueryDmsLockInfoDelegate threw exception: ", ex);
                    throw;
                    }
                }
            }

        /// <summary>
        /// Insert entry point. The caller's object is changed in place, since Actiondate is
        /// overwritten before the insert runs.
        /// </summary>
        public long? AddNew(LmDmsconfig param)
            {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
                {
                try
                    {
                    // Uses local time from DateTime.Now, not UTC.
                    param.Actiondate = DateTime.Now;
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "prLMDmsConfigInsert",
                        AddNewDelegate, param);
                    }
                catch (Exception ex)
                    {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // Only the message of the original exception is carried into the new one, so
                    // callers lose its type and stack trace. The full exception is still logged on
                    // the line above.
                    var error = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                    }
                }
            }

        /// <summary>
        /// Update entry point. Like AddNew, it overwrites the caller's Actiondate, and its return
        /// value means different things depending on the provider, as set by UpdateDelegate.
        /// </summary>
        public long? Update(LmDmsconfig param)
            {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
                {
                try
                    {
                    param.Actiondate = DateTime.Now;
                    string sqlCommand = "prLMDmsConfigUpdate";
                    return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure, sqlCommand, UpdateDelegate, param);
                    }
                catch (Exception ex)
                    {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    var error = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                    }
                }
            }

        /// <summary>
        /// param0 picks the query by exact, case-sensitive name. The meaning of param1 and param2
        /// depends on that choice, and every option returns a DataSet with one table.
        /// </summary>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
            {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query3DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
                {
                try
                    {
                    var returnDataSet = new DataSet();
                    var sqlCommand = string.Empty;

                    var opition = Convert.ToString(param0);
                    var parameters = new List<DBParameter>();

                    // For example, param1 "42" and param2 "Lock" give "...WHERE DmsRenditionKey =
                    // 42 AND ValueName = ?" with ValueName bound to "Lock". The key is formatted
                    // into the SQL text, but only after Convert.ToInt64 turns it into a number. A
                    // non-numeric param1 throws FormatException, which is wrapped by the catch
                    // below.
                    if (string.Compare(opition, "GetDmsConfigStatus", StringComparison.Ordinal) == 0)
                        {
                        var Id = Convert.ToInt64(param1);
                        var valueName = Convert.ToString(param2);
                        sqlCommand = string.Format("SELECT * FROM LM_DMSCONFIG WHERE DmsRenditionKey = {0} AND ValueName = ?", Id);
                        parameters.Add(new DBParameter("ValueName", OleDbType.VarWChar, 500, "ValueName", valueName));
                        }
                    else if (string.Compare(opition, "GetDmsLockInfo", StringComparison.Ordinal) == 0)
                        {
                        // Despite its name, this value is bound to the ValueName placeholder by
                        // QueryDmsLockInfoDelegate.
                        var motorPoolCode = Convert.ToString(param1);
                        // param2 is read as an integer and cast to LmDocumentLockType, which
                        // decides the WHERE clause.
                        var type = (LmDocumentLockType)Convert.ToInt32(param2);

                        // Joins each config row through rendition and version to its document,
                        // adding the document's Dms, Volume and ReferencePath columns to the
                        // LM_DMSCONFIG columns.
                        sqlCommand = @"SELECT L.*, D.Dms, D.Volume, D.ReferencePath FROM LM_DMSCONFIG L
							INNER JOIN VELVOVO_DMSRENDITION R ON L.DMSRENDITIONKEY = R.DmsRenditionKey
							INNER JOIN VELVOVO_DMSVERSION V ON R.DmsVersionKey = V.DmsVersionKey
							INNER JOIN VELVOVO_DMSDOCUMENT D ON V.DmsDocumentKey = D.DmsDocumentKey";

                        // Both string-value variants compare STRINGVALUE with a Unicode literal,
                        // '1' or '0'. A lock type that matches none of these cases appends no
                        // WHERE clause.
                        switch (type)
                            {
                            case LmDocumentLockType.LOCK_WITH_VALUE_NAME:
                                sqlCommand += " WHERE ValueName = ?";
                                break;
                            case LmDocumentLockType.LOCK_WITH_VALUE_NAME_AND_STRING_VALUE_ONE:
                                sqlCommand += " WHERE ValueName = ? AND STRINGVALUE = N'1'";
                                break;
                            case LmDocumentLockType.LOCK_WITH_VALUE_NAME_AND_STRING_VALUE_ZERO:
                                sqlCommand += " WHERE ValueName = ? AND STRINGVALUE = N'0'";
                                break;
                            }
                        // This option returns early with its own delegate, so it skips the shared
                        // DBParameterObject path below.
                        returnDataSet.Tables.Add(TrsGenericConnectCommand1Param("Query3DataSet", CommandType.Text, sqlCommand, QueryDmsLockInfoDelegate, motorPoolCode));
                        return returnDataSet;
                        }
                    else if (string.Compare(opition, "IsExistDmsConfigInfo", StringComparison.Ordinal) == 0)
                        {
                        // Builds the same query and parameter as GetDmsConfigStatus. Only the
                        // option name differs.
                        var Id = Convert.ToInt64(param1);
                        var valueName = Convert.ToString(param2);
                        sqlCommand = string.Format("SELECT * FROM LM_DMSCONFIG WHERE DmsRenditionKey = {0} AND ValueName = ?", Id);
                        parameters.Add(new DBParameter("ValueName", OleDbType.VarWChar, 500, "ValueName", valueName));
                        }

                    // Bundles the parameter list with the table name LmDmsconfig for the inherited
                    // QueryTableDelegateWithParamObject.
                    var parameterObject = new DBParameterObject(parameters, "LmDmsconfig");
                    returnDataSet.Tables.Add(TrsGenericConnectCommand1Param("Query3DataSet", CommandType.Text,
                                                                        sqlCommand, QueryTableDelegateWithParamObject, parameterObject));
                    return returnDataSet;
                    }
                catch (Exception ex)
                    {
                    if (Log.IsErrorEnabled) Log.Error("Query3DataSet threw exception", ex);
                    // As in AddNew and Update, the rethrown exception carries only the formatted
                    // message.
                    var error = new CustomErrorDetail("Query3DataSet threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                    }
                }
            }

        /// <summary>
        /// Shared static logger, named after this class's type, used by every method that logs.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
