/*
 * Reads and writes configuration values stored as section, name and value rows. Insert and update
 * hand a VelvovoConfig to the base helper TrsGenericConnectCommand1Param, together with a delegate
 * that binds its fields by position and runs the procedure. Deletes pass SQL text to
 * TrsGenericConnectCommand with ExecuteNoneQueryDelegate. The lookups by section (Query1DataSet)
 * and by section plus value name (GetConfig) lowercase both sides and embed the input as an N'...'
 * literal with single quotes doubled. GetConfig maps rows to objects through FindDelegate and
 * ReaderToList. Every public method logs failures and rethrows them as a plain Exception built
 * from CustomErrorDetail.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for velvovo_config. Each row holds a ConfigName (the section), a ValueName and a
    /// StringValue. Inserts and updates go through stored procedures; deletes and lookups use text
    /// SQL.
    /// </summary>
    public class ConfigDBAccess : DBAccess, IConfigDBAccess
    {
        /// <summary>
        /// Shared by every method for debug, error and timer logging, and named after the declaring
        /// type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get { return "CONFIG"; } }

        protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoConfig param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // OleDb binds by position, so ConfigKey (output) must come first to match
                    // spVELVOVOConfigInsert.
                    IDbDataParameter ps_ConfigKey = insertCommand.Parameters.Add("ConfigKey", OleDbType.BigInt, 0, "ConfigKey");
                    ps_ConfigKey.Direction = ParameterDirection.Output;
                    // The sizes 50, 1000 and 1000 are repeated in UpdateDelegate; a change to a
                    // column length has to be made in both delegates.
                    insertCommand.Parameters.Add("ConfigName", OleDbType.VarWChar, 50, "ConfigName").Value = param.ConfigName;
                    insertCommand.Parameters.Add("ValueName", OleDbType.VarWChar, 1000, "ValueName").Value = param.ValueName;
                    insertCommand.Parameters.Add("StringValue", OleDbType.VarWChar, 1000, "StringValue").Value = param.StringValue;
                    insertCommand.ExecuteNonQuery();
                    // Returns the key that the procedure wrote to the output parameter, cast to
                    // long?.
                    return (long?)ps_ConfigKey.Value;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the same four fields as AddNewDelegate, but all of them are inputs, and the result
        /// is ExecuteNonQuery's count instead of a key.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoConfig param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // Here ConfigKey is an input that selects the row. The order must match
                    // spVELVOVOConfigUpdate.
                    updateCommand.Parameters.Add("ConfigKey", OleDbType.BigInt, 0, "ConfigKey").Value = param.ConfigKey;
                    updateCommand.Parameters.Add("ConfigName", OleDbType.VarWChar, 50, "ConfigName").Value = param.ConfigName;
                    updateCommand.Parameters.Add("ValueName", OleDbType.VarWChar, 1000, "ValueName").Value = param.ValueName;
                    updateCommand.Parameters.Add("StringValue", OleDbType.VarWChar, 1000, "StringValue").Value = param.StringValue;
                    // ExecuteNonQuery's int result is widened to long? on return, so Update
                    // reports a count and not a key.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        public long? AddNew(VELTATIA.TRS.Common.Data.Domain.VelvovoConfig param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The key from AddNewDelegate is passed through unchanged.
                    return (long?)TrsGenericConnectCommand1Param<long?, VelvovoConfig>("AddNew", CommandType.StoredProcedure, "spVELVOVOConfigInsert", AddNewDelegate, param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        public VELTATIA.TRS.Common.Data.Domain.VelvovoConfig Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(VELTATIA.TRS.Common.Data.Domain.VelvovoConfig param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Returns the count from UpdateDelegate; any failure reaches the caller only
                    // as the CustomErrorDetail text.
                    return (long?)TrsGenericConnectCommand1Param<long?, VelvovoConfig>("Update", CommandType.StoredProcedure, "spVELVOVOConfigUpdate", UpdateDelegate, param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes by primary key through text SQL instead of a stored procedure. Because param is
        /// a long, it is formatted as a plain number.
        /// </summary>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // The result is the affected-row count, 0 when no row has that key. For
                    // example, 17 gives "delete from velvovo_config where configkey = 17".
                    string sql = string.Format("delete from velvovo_config where configkey = {0}", param);
                    return (long?)TrsGenericConnectCommand<int>("Delete", CommandType.Text, sql, ExecuteNoneQueryDelegate);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Removes every row of one section at once. Unlike Query1DataSet and GetConfig, the SQL
        /// does not lowercase configname.
        /// </summary>
        public long? DeletebyName(string configName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeletebyName");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeletebyName"))
            {
                try
                {
                    // Doubling each single quote keeps the value inside the N'...' literal; for
                    // example, a'b becomes N'a''b'. A null configName throws here, and the catch
                    // wraps the exception.
                    string sql = "delete from velvovo_config where configname = N'" + configName.Replace("'", "''") + "'";
                    return (long?)TrsGenericConnectCommand<int>("DeletebyName", CommandType.Text, sql, ExecuteNoneQueryDelegate);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeletebyName threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("DeletebyName threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        public DataSet GetAllConfigs()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllConfigs"))
            {
                try
                {
                    if (Log.IsDebugEnabled) Log.Debug("Inside function GetAllConfigs");
                    DataSet ds = new DataSet();

                    // Sorted by section, then by value name, so the rows of one section come out
                    // next to each other.
                    string sql = "select * from velvovo_config order by configname,valuename";
                    ds.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "GetAllConfigs", CommandType.Text, sql, QueryTableDelegate, "VelvovoConfig"));
                    return ds;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllConfigs threw exception", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("GetAllConfigs threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns all rows of one section in a one-table DataSet. param0 goes through ToString, so
        /// any object is accepted; a null param0 throws NullReferenceException, which is wrapped.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    if (Log.IsDebugEnabled) Log.Debug("Inside function Query1DataSet");
                    DataSet ds = new DataSet();

                    // Both sides are lowercased so the section matches regardless of case. For
                    // example, "Mail" becomes N'mail', which is compared with lower(configname).
                    string sql = "select * from velvovo_config where lower(configname) = N'" + (param0.ToString().ToLower().Replace("'", "''")) + "'";
                    ds.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "Query1DataSet", CommandType.Text, sql, QueryTableDelegate, "VelvovoConfig"));
                    return ds;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Maps each row to a VelvovoConfig. The list is created only on the first row, so a reader
        /// with no rows yields null instead of an empty list, and callers must check for null.
        /// </summary>
        private IList<VELTATIA.TRS.Common.Data.Domain.VelvovoConfig> ReaderToList(IDataReader reader)
        {
            IList<VELTATIA.TRS.Common.Data.Domain.VelvovoConfig> list = null;
            while (reader.Read())
            {
                if (list == null)
                {
                    list = new List<VelvovoConfig>();
                }

                VELTATIA.TRS.Common.Data.Domain.VelvovoConfig obj = new VELTATIA.TRS.Common.Data.Domain.VelvovoConfig();
                // ConfigKey is parsed from its text form, so any numeric column type works. A
                // DBNull key becomes an empty string, and long.Parse throws on it.
                obj.ConfigKey = long.Parse(reader["ConfigKey"].ToString());
                // DBNull text columns become string.Empty, so these three fields are never null on
                // the mapped objects.
                obj.ConfigName = reader["ConfigName"] == DBNull.Value ? string.Empty : (string)reader["ConfigName"];
                obj.StringValue = reader["StringValue"] == DBNull.Value ? string.Empty : (string)reader["StringValue"];
                obj.ValueName = reader["ValueName"] == DBNull.Value ? string.Empty : (string)reader["ValueName"];

                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// The callback GetConfig gives TrsGenericConnectCommand: it runs the command's SQL and
        /// hands the reader to ReaderToList.
        /// </summary>
        protected IList<VELTATIA.TRS.Common.Data.Domain.VelvovoConfig> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks up one value by section and value name, and compares both without regard to case.
        /// It returns null when nothing matches and only the first row when several rows match.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Domain.VelvovoConfig GetConfig(string configSection, string configName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetConfig"))
            {
                try
                {
                    if (Log.IsDebugEnabled) Log.Debug("Inside function GetConfig");

                    string sql = "select * from velvovo_config where lower(configname) = N'" + configSection.ToLower().Replace("'", "''") + "' and lower(valuename) = N'" + configName.ToLower().Replace("'", "''") + "'";
                    IList<VelvovoConfig> list = TrsGenericConnectCommand<IList<VELTATIA.TRS.Common.Data.Domain.VelvovoConfig>>("Query", CommandType.Text, sql, this.FindDelegate);
                    // The null check is required because ReaderToList returns null, not an empty
                    // list, when no row matches.
                    return list == null ? null : list.FirstOrDefault();
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetConfig threw exception", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("GetConfig threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }
    }

}
