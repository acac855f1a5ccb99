/*
 * Reads and writes application records through the DBAccess base class. Each public method hands a
 * command name, command type, SQL text or stored procedure name and a delegate to the base helpers
 * TrsGenericConnectCommand or TrsGenericConnectCommand1Param. Those helpers call the delegate with
 * an ITrsDbCommand. The delegate binds parameters, executes the command and either maps the rows
 * to EctdApplication objects through ReaderToList or fills a DataTable through QueryTableDelegate.
 * Delegates log failures and rethrow them unchanged. Public methods log the failure and replace it
 * with a new Exception built from a CustomErrorDetail string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using log4net;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Interface;
using Enums = VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Application database
    /// </summary>
    public partial class ApplicationDBAccess : DBAccess, IApplicationDBAccess
    {
        #region Private variables

        /// <summary>
        /// Fixed identifier for this access class, overriding the abstract or virtual Name member
        /// of DBAccess.
        /// </summary>
        public override string Name
        {
            get { return "APPLICATION"; }
        }

        #endregion

        #region Delegate methods

        /// <summary>
        /// Binds the insert parameters to the given command, runs it and returns the key the
        /// command writes back into the output parameter.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, EctdApplication param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // Define parameters and values
                    IDbDataParameter parameterValue = insertCommand.Parameters.Add("ApplicationKey", OleDbType.BigInt, 0, "ApplicationKey");
                    // Declaring the key as an output parameter is what lets the value written back
                    // by the command be read from parameterValue once ExecuteNonQuery has run.
                    parameterValue.Direction = ParameterDirection.Output;

                    insertCommand.Parameters.Add("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName").Value = param.ApplicationName;
                    insertCommand.Parameters.Add("ApplicationNumber", OleDbType.BigInt, 0, "ApplicationNumber").Value = param.ApplicationNumber;
                    insertCommand.Parameters.Add("ApplicationType", OleDbType.VarWChar, 50, "ApplicationType").Value = param.ApplicationType;
                    insertCommand.Parameters.Add("Description", OleDbType.VarWChar, 200, "Description").Value = param.Description;
                    // CreationDate is sent only on insert; UpdateDelegate never binds it, so an
                    // update leaves it to the stored procedure.
                    insertCommand.Parameters.Add("CreationDate", OleDbType.Date, 0, "CreationDate").Value = param.CreationDate;

                    insertCommand.ExecuteNonQuery();

                    // Casting the boxed output value to long? gives null when the value is null
                    // and throws InvalidCastException when it is DBNull.Value.
                    return (long?) parameterValue.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);

                    // A bare throw keeps the original stack trace; the calling public method
                    // catches it again and wraps it.
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the update parameters and returns the count that ExecuteNonQuery reports, widened
        /// to long?.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, EctdApplication param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // The same long key is bound as BigInt on PostgreSQL and as VarWChar on every
                    // other provider. The provider is read from GetDbProvider each time this
                    // method runs.
                    if (GetDbProvider() == Enums.DbProvider.PostgreSQL)
                    {
                        updateCommand.Parameters.Add("ApplicationKey", OleDbType.BigInt, 100, "ApplicationName").Value = param.ApplicationKey;
                    }
                    else
                    {
                        updateCommand.Parameters.Add("ApplicationKey", OleDbType.VarWChar, 100, "ApplicationName").Value = param.ApplicationKey;
                    }

                    updateCommand.Parameters.Add("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName").Value = param.ApplicationName;
                    updateCommand.Parameters.Add("ApplicationNumber", OleDbType.BigInt, 0, "ApplicationNumber").Value = param.ApplicationNumber;
                    updateCommand.Parameters.Add("ApplicationType", OleDbType.VarWChar, 50, "ApplicationType").Value = param.ApplicationType;
                    updateCommand.Parameters.Add("Description", OleDbType.VarWChar, 200, "Description").Value = param.Description;
                    

                    // Execute command
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the key of the row to delete and returns the count that ExecuteNonQuery reports.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand deleteCommand, long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    // Define parameters and values
                    deleteCommand.Parameters.Add("ApplicationKey", OleDbType.BigInt, 0, "ApplicationKey").Value = param;

                    // The count comes straight from the provider, so a key with no matching row
                    // gives 0 and does not raise an error.
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDelegate threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the command as a reader and maps each row through ReaderToList. A result with no
        /// rows gives null, not an empty list.
        /// </summary>
        protected IList<EctdApplication> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDelegate threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the name as the only parameter and lets QueryTableDelegate fill a DataTable,
        /// passing "ectd_application" as its string argument.
        /// </summary>
        public DataTable QueryApplicationByNameDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside QueryApplicationByNameDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryApplicationByNameDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param;
                    DataTable dt = QueryTableDelegate(cmd, "ectd_application");

                    return dt;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QueryApplicationByNameDelegate threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Binds a single Type parameter for the caller-supplied command text and fills a DataTable
        /// through QueryTableDelegate with "ECTDApplications".
        /// </summary>
        public DataTable QueryApplicationByTemplateTypeDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside QueryApplicationByTemplateTypeDelegate");

            // Timings from this method are logged under the label QueryApplicationByNameDelegate,
            // not under this method's own name.
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryApplicationByNameDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("Type", OleDbType.VarWChar, 100, "Type").Value = param;
                    DataTable dt = QueryTableDelegate(cmd, "ECTDApplications");

                    return dt;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QueryApplicationByTemplateTypeDelegate threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Binds only MetadataValue, so the command text passed in must expect exactly that one
        /// parameter.
        /// </summary>
        public DataTable QueryApplicationKeyBySubmissionTypeMetaData(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside QueryApplicationKeyBySubmissionTypeMetaData");

            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryApplicationKeyBySubmissionTypeMetaData"))
            {
                try
                {
                    cmd.Parameters.Add("MetadataValue", OleDbType.VarWChar, 200, "MetadataValue").Value = param;
                    DataTable dt = QueryTableDelegate(cmd, "APPLICATIONSEARCH");

                    return dt;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QueryApplicationKeyBySubmissionTypeMetaData threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Binds MetadataValue before MetadataName. The command text passed in must expect the two
        /// parameters in that order if the provider matches them by position.
        /// </summary>
        public DataTable QueryApplicationKeyMetaData(ITrsDbCommand cmd, EctdMetadata param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside QueryApplicationKeyMetaData");

            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryApplicationKeyMetaData"))
            {
                try
                {
                    cmd.Parameters.Add("MetadataValue", OleDbType.VarWChar, 200, "MetadataValue").Value = param.MetadataValue;
                    cmd.Parameters.Add("MetadataName", OleDbType.VarWChar, 200, "MetadataName").Value = param.MetadataName;
                    DataTable dt = QueryTableDelegate(cmd, "APPLICATIONSEARCH");

                    return dt;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QueryApplicationKeyMetaData threw exception: ", ex);

                    throw;
                }
            }
        }

        
        /// <summary>
        /// The string argument is bound as MetadataName, and the result table is filled through
        /// QueryTableDelegate with "APPLICATIONSEARCH".
        /// </summary>
        public DataTable QueryApplicationContainningFileDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside QueryApplicationContainningFileDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryApplicationContainningFileDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("MetadataName", OleDbType.VarWChar, 200, "MetadataName").Value = param;
                    DataTable dt = QueryTableDelegate(cmd, "APPLICATIONSEARCH");

                    return dt;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QueryApplicationContainningFileDelegate threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the name and reuses FindDelegate, so this method returns typed objects and not a
        /// DataTable. When no row matches it returns null, and its timer wraps the timer of
        /// FindDelegate.
        /// </summary>
        public IList<EctdApplication> QueryGetEctdApplicationObjectDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside QueryGetEctdApplicationObjectDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryGetEctdApplicationObjectDelegate"))
            {
                try
                {
                    // Define parameters and values
                    cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param;

                    return FindDelegate(cmd);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QueryGetEctdApplicationObjectDelegate threw exception: ", ex);

                    throw;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the spApplicationInsert stored procedure with AddNewDelegate and returns the key
        /// produced by the insert.
        /// </summary>
        public long? AddNew(EctdApplication param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, EctdApplication>("AddNew", CommandType.StoredProcedure, "spApplicationInsert",
                        AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);

                    // Callers receive a plain Exception that carries only the error string. The
                    // original exception type and stack survive only in the log entry above.
                    var err = new CustomErrorDetail("AddNew threw exception", ex.Message);

                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Looks up one application by key with inline text SQL. For example, 42 gives "select *
        /// from ectd_application where ApplicationKey=42 ".
        /// </summary>
        public EctdApplication Find(long param)
        {
            var sqlFind = String.Format("select * from ectd_application where ApplicationKey={0} ", param);

            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // The command name "Query" is passed to the helper here, not "Find".
                    var list = TrsGenericConnectCommand<IList<EctdApplication>>("Query", CommandType.Text, sqlFind, FindDelegate);

                    // No rows gives a null list and therefore null. One row is returned as is.
                    // More than one row makes SingleOrDefault throw InvalidOperationException,
                    // which the catch below wraps.
                    return list == null ? null : list.SingleOrDefault();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);

                    var err = new CustomErrorDetail("Find threw exception", ex.Message);

                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs spApplicationUpdate through UpdateDelegate and returns the affected-row count that
        /// ExecuteNonQuery reports.
        /// </summary>
        public long? Update(EctdApplication param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, EctdApplication>("Update", CommandType.StoredProcedure, "spApplicationUpdate",
                        UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);

                    var err = new CustomErrorDetail("Update threw exception", ex.Message);

                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs spApplicationDelete through DeleteDelegate and returns the affected-row count that
        /// ExecuteNonQuery reports.
        /// </summary>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure, "spApplicationDelete", DeleteDelegate,
                        param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);

                    var err = new CustomErrorDetail("Delete threw exception", ex.Message);

                    throw new Exception(err.ErrorString);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps each reader row to an EctdApplication. ApplicationKey, ApplicationName and
        /// ApplicationNumber are required: a DBNull in any of them throws, either FormatException
        /// from Parse on an empty string or InvalidCastException from the string cast.
        /// ApplicationNumber goes through int.Parse, so a stored value outside the Int32 range
        /// throws OverflowException. For the optional columns, ApplicationType and Description
        /// become empty strings, while IsDeleted and CreationDate become null.
        /// </summary>
        private IList<EctdApplication> ReaderToList(IDataReader reader)
        {
            IList<EctdApplication> list = null;

            while (reader.Read())
            {
                // The list is created only when the first row is read, so a reader with no rows
                // leaves it null.
                if (list == null) list = new List<EctdApplication>();

                var application = new EctdApplication
                                  {
                                      ApplicationKey = long.Parse(reader["ApplicationKey"].ToString()),
                                      ApplicationName = (string) reader["ApplicationName"],
                                      ApplicationNumber = int.Parse(reader["ApplicationNumber"].ToString()),
                                      ApplicationType =
                                          reader["ApplicationType"] == DBNull.Value
                                              ? string.Empty
                                              : (string) reader["ApplicationType"],
                                      Description =
                                          reader["Description"] == DBNull.Value
                                              ? string.Empty
                                              : (string) reader["Description"],
                                      IsDeleted =
                                          reader["IsDeleted"] == DBNull.Value
                                              ? null
                                              : int.Parse(reader["IsDeleted"].ToString()),
                                      CreationDate =
                                          reader["CreationDate"] == DBNull.Value
                                              ? null
                                              : (DateTime) reader["CreationDate"]
                                  };

                list.Add(application);
            }

            // Returns null for no rows, and FindDelegate, Find and
            // QueryGetEctdApplicationObjectDelegate all depend on that. Find checks for null
            // before calling SingleOrDefault.
            return list;
        }

        /// <summary>
        /// Returns a DataSet with one table holding every application whose IsDeleted equals 0,
        /// sorted by name. Rows where IsDeleted is NULL are left out, because in SQL NULL = 0 is
        /// not true.
        /// </summary>
        public DataSet GetAllApplications()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllApplications"))
            {
                try
                {
                    var ds = new DataSet();

                    var sqlStatement = "select * from ectd_application where IsDeleted = 0 order by applicationname";
                     
                    // Reuses QueryTableDelegate as the one-parameter delegate, passing
                    // "ectd_application" as its string argument with the text command.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, sqlStatement, QueryTableDelegate, "ectd_application"));

                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllApplications threw exception", ex);

                    var err = new CustomErrorDetail("GetAllApplications threw exception", ex.Message);

                    throw new Exception(err.ErrorString);
                }
            }
        }

        #endregion
    }
}
