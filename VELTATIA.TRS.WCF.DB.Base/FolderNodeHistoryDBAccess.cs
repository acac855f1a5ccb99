/*
 * Reads and writes folder node history rows for the database region named by Name. AddNew sends a
 * record to the stored procedure spFolderHistoryInsert by handing AddNewDelegate and the record to
 * the inherited TrsGenericConnectCommand1Param, then returns the key the procedure writes back.
 * Query1DataSet builds a text query for one folder node key and wraps the resulting table in a new
 * DataSet. Find, Update and Delete throw NotSupportedException, so through this class history rows
 * can only be added and read.
 */
namespace VELTATIA.TRS.WCF.DB.Base
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.Reflection;

    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.WCF.DB.Interface;
    using VELTATIA.TRS.WCF.DB.Objects;

    using log4net;

    /// <summary>
    /// Folder node history database access.
    /// </summary>
    public class FolderNodeHistoryDBAccess : DBAccess, IFolderNodeHistoryDBAccess
    {
        /// <summary>
        /// The Log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the Name of the database region.
        /// </summary>
        public override string Name
        {
            get
            {
                // Fixed region identifier returned for every instance of this class.
                return "FOLDERNODEHISTORY";
            }
        }

        #region Insert Methods

        /// <summary>
        /// The add new delegate.
        /// </summary>
        /// <param name="insertCommand">
        /// The insert command.
        /// </param>
        /// <param name="param">
        /// The param.
        /// </param>
        /// <returns>
        /// History key
        /// </returns>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, EctdFoldernodehistory param)
        {
            // Binds the record's fields to the insert command, runs it, and returns the output
            // key; the command is supplied by the caller, here the base helper that AddNew calls.
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {

                try
                {
                    // Add OleDbParameters

                    var historyKeyParam = insertCommand.Parameters.Add("HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
                    // Marked as output so the stored procedure can fill it; its Value is read only
                    // after ExecuteNonQuery at the end of the try block.
                    historyKeyParam.Direction = ParameterDirection.Output;

                    // OleDb binds these parameters by position, so the order of the Add calls must
                    // stay in step with the stored procedure's parameter list.
                    insertCommand.Parameters.Add("FolderNodeKey", OleDbType.BigInt, 0, "FolderNodeKey").Value =
                        param.FolderNodeKey;
                    insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
                    insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
                    // The action date is taken from GetCurrentDateTime at insert time, not from
                    // the record passed in.
                    insertCommand.Parameters.Add("ActionDate", OleDbType.Date, 8, "ActionDate").Value =
                        GetCurrentDateTime();
                    insertCommand.Parameters.Add("ReasonForChange", OleDbType.VarWChar, 2500, "ReasonForChange").Value =
                        param.ReasonForChange;
                    insertCommand.Parameters.Add("StringResourceId", OleDbType.VarWChar, 400, "StringResourceId").Value = param.StringResourceId;
                    // Param0 to Param5 are each sent as VarWChar with size 2000.
                    insertCommand.Parameters.Add("Param0", OleDbType.VarWChar, 2000, "Param0").Value = param.Param0;
                    insertCommand.Parameters.Add("Param1", OleDbType.VarWChar, 2000, "Param1").Value = param.Param1;
                    insertCommand.Parameters.Add("Param2", OleDbType.VarWChar, 2000, "Param2").Value = param.Param2;
                    insertCommand.Parameters.Add("Param3", OleDbType.VarWChar, 2000, "Param3").Value = param.Param3;
                    insertCommand.Parameters.Add("Param4", OleDbType.VarWChar, 2000, "Param4").Value = param.Param4;
                    insertCommand.Parameters.Add("Param5", OleDbType.VarWChar, 2000, "Param5").Value = param.Param5;

                    insertCommand.ExecuteNonQuery();
                    // Casts the output value to a nullable long; this is the history key returned
                    // through AddNew.
                    return (long?)historyKeyParam.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // Rethrows with the original stack trace so AddNew's catch can log and wrap
                    // it.
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts a new record into folder node history
        /// </summary>
        /// <param name="param">
        /// New record
        /// </param>
        /// <returns>
        /// Folder node history key
        /// </returns>
        public long? AddNew(EctdFoldernodehistory param)
        {

            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Generic arguments are the result type long? and the single parameter type;
                    // the delegate receives the record as param.
                    return TrsGenericConnectCommand1Param<long?, EctdFoldernodehistory>("AddNew", CommandType.StoredProcedure, "spFolderHistoryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    // Any failure, including one from AddNewDelegate, reaches the caller as a
                    // plain Exception carrying only detail.ErrorString, not the original exception
                    // type.
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        #endregion
        #region SQL Query Methods

        /// <summary>
        /// Returns a dataset containing the history table
        /// </summary>
        /// <param name="param">ID of Folder or Document to get history of</param>
        /// <returns>
        /// Dataset
        /// </returns>
        public override DataSet Query1DataSet(object param)
        {

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {

                try
                {
                    DataSet ds = new DataSet();

                    // The cast needs a boxed long; a boxed int or null throws here and ends up as
                    // the wrapped Exception below.
                    long folderNodeKey = (long)param;
                    // Adds a SubjectKey column copying foldernodekey and a constant SubjectType
                    // column of 3 ahead of every table column; for param 42 the filter reads where
                    // foldernodekey = 42.
                    string query = string.Format("select foldernodekey as {0}, 3 as {1}, ectd_foldernodehistory.* from ectd_foldernodehistory where foldernodekey = {2}", "SubjectKey", "SubjectType", folderNodeKey);

                    // The string EctdFoldernodehistory is the single parameter passed through to
                    // QueryTableDelegate; the returned table is the DataSet's only table.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, query, QueryTableDelegate, "EctdFoldernodehistory"));
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        #endregion
        #region Other methods

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>Not supported</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public EctdFoldernodehistory Find(long param)
        {
            // History lookup by key is not offered here; callers must use Query1DataSet.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>Not supported</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public long? Update(EctdFoldernodehistory param)
        {
            // History rows are not changed once written through this class.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>Not supported</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public long? Delete(long param)
        {
            // History rows are not removed through this class.
            throw new NotSupportedException();
        }
        #endregion
    }
}
