/*
 * Records monitored instances in VELVOVO_HEALTHMONITOR: inserts run spHealthMonitorInsert, while
 * find, update, alias change, delete and listing run SQL text with ? placeholders. Each public
 * method starts a database timer, hands a private delegate to TrsGenericConnectCommand or its
 * one-parameter variant, and on failure logs and throws a new Exception built from
 * CustomErrorDetail. Methods taking two values pack them into an object array that the delegate
 * reads by index, so array order and placeholder order must agree. Rows read back have
 * LastModified marked as UTC.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for VELVOVO_HEALTHMONITOR rows. A row has an ID and is looked up by instance name
    /// plus type. LastModified is always written here as UTC now, never taken from the caller.
    /// </summary>
    public class HealthMonitorDBAccess : DBAccess, IHealthMonitorDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get; } = "HEALTHMONITOR";

        /// <summary>
        /// Returns the ID that the insert procedure writes to its output parameter; name and type
        /// are packed as [name, type] for AddNewDelegate.
        /// </summary>
        public long? AddNew(string name, int type)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    var param = new object[] { name, type };
                    return TrsGenericConnectCommand1Param<long?, object[]>(
                          "AddNew", CommandType.StoredProcedure, "spHealthMonitorInsert",
                          AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    // The new exception keeps only the message; the original exception type and
                    // stack trace exist only in the log entry above.
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        public long? Update(VelvovoHealthMonitor healthMonitor)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // OleDb text commands fill ? placeholders by position, so UpdateDelegate must
                    // add InstanceData, LastModified and ID in exactly this order. Only
                    // InstanceData and the timestamp change; name, type and alias stay as stored.
                    string sqlCmd = "UPDATE VELVOVO_HEALTHMONITOR SET INSTANCEDATA = ?, LASTMODIFIED = ? WHERE ID = ?";
                    return TrsGenericConnectCommand1Param<long?, VelvovoHealthMonitor>(
                          "Update", CommandType.Text, sqlCmd,
                          UpdateDelegate, healthMonitor);
                }
                catch (Exception ex)
                {
                    Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the matching row's ID, or 0 when none exists (see FindDelegate), so callers test
        /// for 0 rather than null.
        /// </summary>
        public long? Find(string name, int type)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    var param = new object[] { name, type };
                    string sqlCmd = "SELECT ID FROM VELVOVO_HEALTHMONITOR WHERE INSTANCENAME = ? AND TYPE = ?";
                    return TrsGenericConnectCommand1Param<long?, object[]>(
                          "Find", CommandType.Text, sqlCmd,
                          FindDelegate, param);
                }
                catch (Exception ex)
                {
                    Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the affected-row count, which is 0 when no row has that ID.
        /// </summary>
        public long? Delete(long id)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    string sqlCmd = "DELETE FROM VELVOVO_HEALTHMONITOR WHERE ID = ?";
                    return TrsGenericConnectCommand1Param<long?, long>(
                          "Delete", CommandType.Text, sqlCmd,
                          DeleteDelegate, id);
                }
                catch (Exception ex)
                {
                    Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        public IList<VelvovoHealthMonitor> GetListHealthMonitor()
        {
            // Timings for this method are logged under the label "Delete".
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // SELECT * lets ReaderToList pick columns by name; rows come highest ID first.
                    string sqlCmd = "SELECT * FROM VELVOVO_HEALTHMONITOR ORDER BY ID DESC";
                    return TrsGenericConnectCommand("GetListHealthMonitor", CommandType.Text, sqlCmd,
                                                    GetDelegate);
                }
                catch (Exception ex)
                {
                    Log.Error("GetListHealthMonitor threw exception: ", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("GetListHealthMonitor threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        public long? UpdateAlias(long id, string alias)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateAlias"))
            {
                try
                {
                    // The array order is [alias, id] to match "SET ALIAS = ? WHERE ID = ?", which
                    // UpdateAliasDelegate binds by index.
                    var param = new object[] { alias, id };
                    string sqlCmd = "UPDATE VELVOVO_HEALTHMONITOR SET ALIAS = ? WHERE ID = ?";
                    return TrsGenericConnectCommand1Param<long?, object[]>(
                          "UpdateAlias", CommandType.Text, sqlCmd,
                          UpdateAliasDelegate, param);
                }
                catch (Exception ex)
                {
                    Log.Error("UpdateAlias threw exception: ", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("UpdateAlias threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        #region Privates
        /// <summary>
        /// The output ID parameter is added first, followed by name, type and a LastModified of UTC
        /// now; the name parameter is sized at 100 characters.
        /// </summary>
        private long? AddNewDelegate(ITrsDbCommand cmd, object[] param)
        {
            try
            {
                IDbDataParameter IDParam = cmd.Parameters.Add("ID", OleDbType.BigInt, 0, "ID");
                IDParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add("InstanceName", OleDbType.VarWChar, 100, "InstanceName").Value = param[0].ToString();
                cmd.Parameters.Add("Type", OleDbType.Integer, 0, "Type").Value = Convert.ToInt32(param[1]);
                cmd.Parameters.Add("LastModified", OleDbType.Date, 0, "LastModified").Value = DateTime.UtcNow;
                int result = cmd.ExecuteNonQuery();
                // The unboxing cast succeeds only when the provider returns the output as a boxed
                // long or null; any other boxed type, DBNull included, makes it throw
                // InvalidCastException.
                return (long?)IDParam.Value;
            }
            catch (Exception ex)
            {
                Log.Error("UpdateAliasDelegate threw exception: ", ex);
                throw ex;
            }
        }

        private long? UpdateDelegate(ITrsDbCommand cmd, VelvovoHealthMonitor param)
        {
            try
            {
                // With size 0 the parameter's length is taken from the value itself.
                cmd.Parameters.Add("InstanceData", OleDbType.LongVarWChar, 0, "InstanceData").Value = param.InstanceData;
                cmd.Parameters.Add("LastModified", OleDbType.Date, 0, "LastModified").Value = DateTime.UtcNow;
                cmd.Parameters.Add("ID", OleDbType.BigInt, 0, "ID").Value = param.ID;
                return Convert.ToInt64(cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                Log.Error("UpdateAliasDelegate threw exception: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Both values are read by index from the [name, type] array and bound to "INSTANCENAME = ?
        /// AND TYPE = ?" in that order.
        /// </summary>
        private long? FindDelegate(ITrsDbCommand cmd, object[] param)
        {
            try
            {
                cmd.Parameters.Add("InstanceName", OleDbType.VarWChar, 100, "InstanceName").Value = param[0].ToString();
                cmd.Parameters.Add("Type", OleDbType.Integer, 0, "Type").Value = Convert.ToInt32(param[1]);
                IDataReader dataReader = cmd.ExecuteReader();
                // Only the first row's first column is read; when no row matches, the result is 0
                // rather than null. Convert.ToInt64 accepts any numeric column type, so a decimal
                // 17 comes back as 17.
                return dataReader.Read() ? Convert.ToInt64(dataReader[0]) : 0;
            }
            catch (Exception ex)
            {
                Log.Error("FindDelegate threw exception: ", ex);
                throw ex;
            }
        }

        private long? UpdateAliasDelegate(ITrsDbCommand cmd, object[] param)
        {
            try
            {
                cmd.Parameters.Add("Alias", OleDbType.VarWChar, 100, "Alias").Value = param[0].ToString();
                // The ID goes through Convert.ToInt32 before being bound as BigInt, so an ID above
                // 2147483647 throws OverflowException here.
                cmd.Parameters.Add("ID", OleDbType.BigInt, 0, "ID").Value = Convert.ToInt32(param[1]);
                return Convert.ToInt64(cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                Log.Error("UpdateAliasDelegate threw exception: ", ex);
                throw ex;
            }
        }

        private IList<VelvovoHealthMonitor> GetDelegate(ITrsDbCommand cmd)
        {
            try
            {
                // This method shares ReaderToList, so an empty table yields null rather than an
                // empty list.
                return ReaderToList(cmd.ExecuteReader());
            }
            catch (Exception ex)
            {
                Log.Error("GetDelegate threw exception: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The single value fills the one ? in "DELETE FROM VELVOVO_HEALTHMONITOR WHERE ID = ?".
        /// </summary>
        private long? DeleteDelegate(ITrsDbCommand cmd, long id)
        {
            try
            {
                cmd.Parameters.Add("ID", OleDbType.BigInt, 0, "ID").Value = id;
                return Convert.ToInt64(cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                Log.Error("DeleteDelegate threw exception: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Each row's columns are read by name and parsed from their string forms; the list is
        /// created on the first row, so no rows gives null.
        /// </summary>
        private IList<VelvovoHealthMonitor> ReaderToList(IDataReader dataReader)
        {
            IList<VelvovoHealthMonitor> aHealthMonitors = null;
            while (dataReader.Read())
            {
                if (aHealthMonitors == null)
                {
                    aHealthMonitors = new List<VelvovoHealthMonitor>();
                }

                VelvovoHealthMonitor aHealthMonitor = new VelvovoHealthMonitor();
                aHealthMonitor.ID = long.Parse(dataReader["ID"].ToString());
                aHealthMonitor.InstanceName = dataReader["InstanceName"].ToString();
                aHealthMonitor.Alias = dataReader["Alias"].ToString();
                // A NULL in ID or Type becomes an empty string and makes the parse throw
                // FormatException, while text columns such as InstanceData and Alias simply come
                // back empty.
                aHealthMonitor.Type = int.Parse(dataReader["Type"].ToString());
                aHealthMonitor.InstanceData = dataReader["InstanceData"].ToString();
                aHealthMonitor.Alias = dataReader["Alias"].ToString();
                // The stored value is parsed in the current culture and then only labelled UTC;
                // SpecifyKind does not shift the clock time, which matches the UTC now written on
                // insert and update.
                DateTime dateTime = DateTime.Parse(dataReader["LastModified"].ToString());
                aHealthMonitor.LastModified = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);

                aHealthMonitors.Add(aHealthMonitor);
            }
            return aHealthMonitors;
        }
        #endregion
    }
}
