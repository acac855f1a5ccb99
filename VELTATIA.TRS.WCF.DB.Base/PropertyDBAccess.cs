/*
 * Reads and writes rows of the VELVOVO_Property table, a tree linked through ParentKey, picking
 * SQL text or stored procedures according to the configured database provider. Each public method
 * passes a command name or SQL text and one of the protected delegates to the inherited
 * TrsGenericConnectCommand1Param, and the delegate fills the ITrsDbCommand it is given with
 * parameters and executes it. Reads return the chosen key's ancestors and descendants in one
 * table, inserts return the new key, and updates and deletes return the ExecuteNonQuery result.
 * Delegates log and rethrow failures unchanged; the public methods log them again and throw a new
 * plain Exception.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for VELVOVO_Property rows, which form a tree through ParentKey. Each public method
    /// wraps its delegate in a connect-and-command call. Failures are logged both in the delegate
    /// and in the public method.
    /// </summary>
    public class PropertyDBAccess : DBAccess, IPropertyDBAccess
    {
        /// <summary>
        /// The logger is keyed to the declaring type found by reflection, so its entries carry this
        /// class's full name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Base Properties

		public override string Name => "PROPERTY";

        #endregion Base Properties

        #region Interface Implementation

        /// <summary>
        /// Runs the prepared command and returns its rows as a single table at Tables[0], named
        /// "VelvovoProperty". Rows are not filtered or reshaped here.
        /// </summary>
        protected DataSet OpenPropertyDelegate(ITrsDbCommand readCommand, int propertykey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside OpenPropertyDelegate");
            // The timer is disposed when the using block exits, on both the normal and the
            // exception path.
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "OpenPropertyDelegate"))
            {
                try
                {

                    DataSet ds = new DataSet();

					//Tables[0] = Property
					readCommand.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value = propertykey;
					IDataReader properties = readCommand.ExecuteReader();
                    var prop = new DataTable("VelvovoProperty");
                    // DataTable.Load consumes the whole reader, so the table holds every row the
                    // query or procedure produced, in the order they arrived.
                    prop.Load(properties);
                    ds.Tables.Add(prop);

                    return ds;
                }
                catch(Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("OpenPropertyDelegate threw exception: ", Exc);
                    throw;
                }
            }
        }

        protected long? AddNewDelegate(ITrsDbCommand command, VelvovoProperty param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // Different logic for getting auto increment value between different provider.
                    DbProvider provider = this.GetDbProvider();
                    if (provider == DbProvider.OleDb)
                    {
                        // This output parameter starts with the caller's PropertyKey as its value,
                        // and the procedure's output replaces it once the command has run.
                        var outParm = new OleDbParameter
                        {
                            Value = param.PropertyKey,
                            Direction = ParameterDirection.Output,
                            DbType = DbType.Int64,
                            SourceColumn = "PropertyKey"
                        };
                        command.Parameters.Add(outParm);
                        // A missing or non-positive parent is sent as NULL, so the new row is a
                        // root; for example, ParentKey 0 or -5 both become DBNull, while ParentKey
                        // 12 is passed as 12.
                        command.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = (!param.ParentKey.HasValue || param.ParentKey <= 0) ? DBNull.Value : (object)param.ParentKey;
                        command.Parameters.Add("Name", OleDbType.VarWChar, 1000, "Name").Value = param.Name;

                        // The scalar result is discarded on this path, and the new key is taken
                        // only from the output parameter.
                        command.ExecuteScalar();
                        // The output value is turned into a string and parsed. If it comes back as
                        // DBNull, ToString yields an empty string, long.Parse throws, and the
                        // catch below logs and rethrows that error.
                        return outParm.Value != null ? long.Parse(outParm.Value.ToString()) : null;
                    }

                    if (provider == DbProvider.PostgreSQL)
                    {
                        // Here the key is only an output parameter. No input value is set, because
                        // the procedure is expected to generate it.
                        var parameter = command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey");
                        parameter.Direction = System.Data.ParameterDirection.Output;

                        command.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = (!param.ParentKey.HasValue || param.ParentKey <= 0) ? DBNull.Value : (object)param.ParentKey;
                        command.Parameters.Add("Name", OleDbType.VarWChar, 1000, "Name").Value = param.Name;
                        command.ExecuteNonQuery();

                        return parameter.Value != null ? long.Parse(parameter.Value.ToString()) : null;
                    }

                    // For any other provider the caller's PropertyKey is sent as input, and the
                    // new key is read from the first column of the first row that ExecuteScalar
                    // returns.
                    command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value = param.PropertyKey;
                    command.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = (!param.ParentKey.HasValue || param.ParentKey <= 0) ? DBNull.Value : (object)param.ParentKey;
                    command.Parameters.Add("Name", OleDbType.VarWChar, 1000, "Name").Value = param.Name;

                    return long.Parse(command.ExecuteScalar().ToString());
                }
                catch (Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("Inside AddNewDelegate threw exception: ", Exc);
                    throw;
                }
            }
        }

        protected long? UpdateDelegate(ITrsDbCommand command, VelvovoProperty param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value = (param.PropertyKey);
                    command.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = (!param.ParentKey.HasValue || param.ParentKey <= 0) ? DBNull.Value : (object)param.ParentKey;
                    command.Parameters.Add("Name", OleDbType.VarWChar, 1000, "Name").Value = param.Name;

                    // ExecuteNonQuery's int result is widened to long? and returned as is, so the
                    // caller sees whatever count the provider reports for the procedure.
                    return command.ExecuteNonQuery();
                }
                catch (Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", Exc);
                    throw;
                }
            }
        }

        protected long? DeleteDelegate(ITrsDbCommand command, long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDelegate");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {

					// All three parameters that insert and update use are sent here as well. Name
					// is an empty string and ParentKey is 0, so only PropertyKey carries the
					// caller's value.
					command.Parameters.Add("Name", OleDbType.VarWChar, 1000, "Name").Value = string.Empty;
					command.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = 0;
					command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value = param;

					return command.ExecuteNonQuery();

                }
                catch (Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", Exc);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the selected property together with its whole ancestor chain and all of its
        /// descendants. Siblings and their subtrees are not included.
        /// </summary>
        public DataSet OpenProperty(int propertykey)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside OpenProperty");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "OpenProperty"))
            {
                try
                {
                    DataSet ds = new DataSet();
                    DbProvider provider = this.GetDbProvider();
                    if (provider == DbProvider.OleDb)
                    {
                        // This uses hierarchical CONNECT BY syntax. The first branch follows PRIOR
                        // ParentKey = PropertyKey upward to the ancestors, and the second follows
                        // PRIOR PropertyKey = ParentKey downward to the descendants. UNION drops
                        // the start row that both branches return. For example, in a chain 1→2→3→4
                        // with key 3, the upward branch gives 3, 2, 1 and the downward branch
                        // gives 3, 4, so the result is ids 1, 2, 3, 4 ordered by Id.
                        String SQLSelectProperty = String.Format(
                        @"SELECT PropertyKey AS Id, ParentKey As ParentId, Name AS Name
                                          FROM VELVOVO_Property Key
                                          CONNECT BY PRIOR ParentKey = PropertyKey
                                          START WITH PropertyKey = {0}
                                        UNION
                                        SELECT PropertyKey AS Id, ParentKey As ParentId, Name AS Name
                                          FROM VELVOVO_Property Key
                                          CONNECT BY PRIOR PropertyKey = ParentKey
                                          START WITH PropertyKey = {1}
                                        ORDER BY Id",  propertykey, propertykey);
                        return this.TrsGenericConnectCommand1Param<DataSet, int>("OpenProperty", CommandType.Text, 
                            SQLSelectProperty, OpenPropertyDelegate, propertykey);
                    } 
                    else if (provider == DbProvider.PostgreSQL)
                    {
                        // These recursive CTEs are the same walk in PostgreSQL syntax. CTE a joins
                        // each row's ParentId to the next PropertyKey to climb to the root, and
                        // CTE b joins each Id to children's ParentKey to descend. UNION, not UNION
                        // ALL, removes the start row that both halves return.
                        String SQLSelectProperty = String.Format(
                        @"(WITH RECURSIVE a AS (
															SELECT PropertyKey AS Id, ParentKey As ParentId, Name AS Name
															FROM VELVOVO_Property
															WHERE PropertyKey = {0}
															UNION ALL
															SELECT d.PropertyKey AS Id, d.ParentKey As ParentId, d.Name AS Name
															FROM VELVOVO_Property d
															JOIN a ON a.ParentId = d.PropertyKey )
															SELECT id, ParentId,Name FROM a)
														UNION
															(WITH RECURSIVE b AS (
															SELECT PropertyKey AS Id, ParentKey As ParentId, Name AS Name
															FROM VELVOVO_Property
															WHERE PropertyKey = {1}
															UNION ALL
															SELECT d.PropertyKey AS Id, d.ParentKey As ParentId, d.Name AS Name
															FROM VELVOVO_Property d
															JOIN b ON b.Id = d.ParentKey )
															SELECT id, ParentId,Name FROM b)
														ORDER BY Id", propertykey, propertykey);
                        return this.TrsGenericConnectCommand1Param<DataSet, int>("OpenProperty", CommandType.Text,
                            SQLSelectProperty, OpenPropertyDelegate, propertykey);
                    }
                    else
                    {
                        // For other providers the same tree is read by the SPOpenProperty stored
                        // procedure, which receives the key through the PropertyKey parameter that
                        // OpenPropertyDelegate adds.
                        return this.TrsGenericConnectCommand1Param<DataSet, int>("OpenProperty", CommandType.StoredProcedure,
                            "SPOpenProperty", OpenPropertyDelegate, propertykey);
                    }
                }
                catch (Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("OpenProperty threw exception: ", Exc);
					// The exception thrown to callers is a new plain Exception that carries only
					// the CustomErrorDetail string. The original exception is not attached as
					// InnerException, so its type and stack trace survive only in the log entry
					// above.
					CustomErrorDetail ErrorDetail = new CustomErrorDetail("OpenProperty threw exception", Exc.Message);
					throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        public long? AddNew(VelvovoProperty param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Inserts always go through the SPInsertProperty procedure. AddNewDelegate
                    // then decides, per provider, how the generated key is read back.
                    return this.TrsGenericConnectCommand1Param<long?, VelvovoProperty>("AddNew", CommandType.StoredProcedure, "SPInsertProperty", AddNewDelegate, param);
                }
                catch (Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception", Exc);
                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("AddNew threw exception", Exc.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        public long? Update(VelvovoProperty param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // SPUpdateProperty receives the key, the parent (NULL when missing or not
                    // positive) and the name. No existence check is made here, so a key that
                    // matches no row simply gives whatever count the provider reports.
                    return this.TrsGenericConnectCommand1Param<long?, VelvovoProperty>("Update", CommandType.StoredProcedure, "SPUpdateProperty", UpdateDelegate, param);
                }
                catch (Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception", Exc);
                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Update threw exception", Exc.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimer timer = LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // The delete is by key alone through SPDeleteProperty. Whether child rows that
                    // point at the key through ParentKey are affected depends on that procedure
                    // and on the database, not on this code.
                    return this.TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure, "SPDeleteProperty", DeleteDelegate, param);
                }
                catch (Exception Exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception", Exc);
                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Delete threw exception", Exc.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }
        #endregion Interface Implementation
    }
}
