/*
 * Reads and writes table entry node rows. Inserts, updates and deletes go through the stored
 * procedures spIPUBTableEntryInsert, spIPUBTableEntryUpdate and spIPUBTableEntryDelete, while
 * reads run plain select text against ipub_tableentrynodes. Every public method passes a command
 * text and a callback to the inherited TrsGenericConnectCommand1Param. The write callbacks fill
 * the command's parameters and execute it, while the reads use the inherited QueryTableDelegate
 * and wrap the returned table in a new DataSet. Callbacks log and rethrow, and public methods log
 * and then throw a plain Exception built from CustomErrorDetail.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.Common.Configuration;
using log4net;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class TableEntryNodesDBAccess : DBAccess, ITableEntryNodesDBAccess
    {
        #region Private Members

        /// <summary>
        /// Logging helper
        /// </summary>
        private static readonly ILog Log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Members

        /// <summary>
        /// Fixed name that this class reports through the overridden Name member.
        /// </summary>
        public override string Name
        {
            get { return "TABLEENTRYNODES"; }
        }

        #region IRepository Members

        /// <summary>
        /// Binds the insert arguments in procedure order: the output TableEntryNodeKey, then
        /// TableNodeID, ReferenceObjectID, Text, IsOmitted and TableEntryType. OleDb matches them
        /// by position, so reordering these Add calls would shift values into the wrong arguments.
        /// </summary>
        protected Nullable<long> AddNewDelegate(ITrsDbCommand insertCommand, IpubTableentrynode param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            try
            {
                var tabKeyParam = insertCommand.Parameters.Add(
                     "TableEntryNodeKey",
                     OleDbType.BigInt,
                     0,
                        "TableEntryNodeKey");
                tabKeyParam.Direction = ParameterDirection.Output;
                // The output key starts at 0 and is overwritten by the value
                // spIPUBTableEntryInsert returns; the return statement below reads it.
                tabKeyParam.Value = 0;
                insertCommand.Parameters.Add("TableNodeID", OleDbType.BigInt, 0, "TableNodeID").Value = param.TableNodeId;
                insertCommand.Parameters.Add("ReferenceObjectID", OleDbType.BigInt, 0, "ReferenceObjectID").Value = param.ReferenceObjectId;
                // A null Text is sent as DBNull.Value, because ADO.NET treats a parameter whose
                // Value is a plain null as not supplied rather than as SQL NULL. Both branches
                // declare the same VarWChar size of 500.
                if (param.Text == null)
                {
                    insertCommand.Parameters.Add("Text", OleDbType.VarWChar, 500, "Text").Value = DBNull.Value;
                }
                else
                {
                    insertCommand.Parameters.Add("Text", OleDbType.VarWChar, 500, "Text").Value = param.Text;
                }

                insertCommand.Parameters.Add("IsOmitted", OleDbType.Integer, 0, "IsOmitted").Value = param.IsOmitted;
                insertCommand.Parameters.Add("TableEntryType", OleDbType.Integer, 0, "TableEntryType").Value = param.TableEntryType;
                insertCommand.ExecuteNonQuery();
                // Unboxes the generated key into long? for AddNew to return.
                return (Nullable<long>)tabKeyParam.Value;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("AddNewDelegate threw exception: ", ex);

                // The rethrow keeps the original exception for AddNew, which logs it again and
                // then replaces it.
                throw;
            }
        }

        public Nullable<long> AddNew(IpubTableentrynode param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            try
            {
                return TrsGenericConnectCommand1Param(
                    "AddNew",
                    CommandType.StoredProcedure,
                    "spIPUBTableEntryInsert",
                    AddNewDelegate,
                    param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("AddNew threw exception: ", ex);

                // Only ex.Message survives in the new Exception, because the original type and
                // stack are not attached.
                var error = new CustomErrorDetail("AddNew threw exception", ex.Message);
                throw new Exception(error.ErrorString);
            }
        }


        /// <summary>
        /// Binds the long as TableEntryNodeKey, the single argument of spIPUBTableEntryDelete.
        /// </summary>
        protected Nullable<long> DeleteDelegate(ITrsDbCommand deleteCommand, long param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            try
            {
                deleteCommand.Parameters.Add("TableEntryNodeKey", OleDbType.BigInt, 0, "TableEntryNodeKey").Value = param;

                // Returns ExecuteNonQuery's affected-row count, widened to long?.
                return deleteCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("DeleteDelegate threw exception: ", ex);

                throw;
            }
        }

        public Nullable<long> Delete(long param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            try
            {
                return TrsGenericConnectCommand1Param(
                "Delete",
                    CommandType.StoredProcedure,
                    "spIPUBTableEntryDelete",
                    DeleteDelegate,
                    param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Delete threw exception: ", ex);

                var error = new CustomErrorDetail("Delete threw exception", ex.Message);
                throw new Exception(error.ErrorString);
            }
        }

        /// <summary>
        /// Uses the same fields and order as the insert, except that TableEntryNodeKey is an input
        /// taken from param and picks the row that spIPUBTableEntryUpdate changes.
        /// </summary>
        protected Nullable<long> UpdateDelegate(ITrsDbCommand updateCommand, IpubTableentrynode param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            try
            {
                updateCommand.Parameters.Add("TableEntryNodeKey", OleDbType.BigInt, 0, "TableEntryNodeKey").Value = param.TableEntryNodeKey;
                updateCommand.Parameters.Add("TableNodeID", OleDbType.BigInt, 0, "TableNodeID").Value = param.TableNodeId;
                updateCommand.Parameters.Add("ReferenceObjectID", OleDbType.BigInt, 0, "ReferenceObjectID").Value = param.ReferenceObjectId;
                // A null Text becomes DBNull.Value, as in AddNewDelegate, so the column is written
                // as NULL.
                if (param.Text == null)
                {
                    updateCommand.Parameters.Add("Text", OleDbType.VarWChar, 500, "Text").Value = DBNull.Value;
                }
                else
                {
                    updateCommand.Parameters.Add("Text", OleDbType.VarWChar, 500, "Text").Value = param.Text;
                }

                updateCommand.Parameters.Add("IsOmitted", OleDbType.Integer, 0, "IsOmitted").Value = param.IsOmitted;
                updateCommand.Parameters.Add("TableEntryType", OleDbType.Integer, 0, "TableEntryType").Value = param.TableEntryType;
                return updateCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("UpdateDelegate threw exception: ", ex);

                throw;
            }
        }

        public Nullable<long> Update(IpubTableentrynode param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            try
            {
                return TrsGenericConnectCommand1Param(
                    "Update",
                    CommandType.StoredProcedure,
                    "spIPUBTableEntryUpdate",
                    UpdateDelegate,
                    param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Update threw exception: ", ex);
                var error = new CustomErrorDetail("Update threw exception", ex.Message);
                throw new Exception(error.ErrorString);
            }
        }

        #endregion IRepository Members

        /// <summary>
        /// Reads every row of ipub_tableentrynodes with no filter. The table name string is the
        /// value handed to QueryTableDelegate, and the DataTable it yields becomes the only table
        /// of the returned DataSet.
        /// </summary>
        public DataSet GetTableEntryNodes()
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "GetTableEntryNodes"))
            try
            {
                string queryString = "select * from ipub_tableentrynodes";
                DataSet resultDataSet = new DataSet();
                resultDataSet.Tables.Add(TrsGenericConnectCommand1Param("GetTableEntryNodes", CommandType.Text, queryString, QueryTableDelegate, "ipub_tableentrynodes"));
                return resultDataSet;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetTableEntryNodes threw exception: ", ex);

                var error = new CustomErrorDetail("GetTableEntryNodes threw exception", ex.Message);
                throw new Exception(error.ErrorString);
            }
        }

        /// <summary>
        /// Get the table entry nodes of a table node.
        /// </summary>
        public override DataSet Query1DataSet(object param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            try
            {
                // The key is formatted straight into the SQL text. The cast requires param to be a
                // boxed long, so a boxed int or a null throws, and that exception is caught and
                // rewrapped below. For param 42L, the text becomes "select * from
                // ipub_tableentrynodes where TableNodeID = 42".
                string queryString = string.Format("select * from ipub_tableentrynodes where TableNodeID = {0}", (long)param);
                DataSet resultDataSet = new DataSet();
                // The single resulting table is added to a new DataSet, so callers read it as
                // Tables[0].
                resultDataSet.Tables.Add(TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, queryString, QueryTableDelegate, "ipub_tableentrynodes"));
                return resultDataSet;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Query1DataSet threw exception: ", ex);

                // As with the other public methods, the caller gets only the message text inside a
                // plain Exception.
                var error = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                throw new Exception(error.ErrorString);
            }
        }

    }
}
