/*
 * Maintains VELVOVO_Registry entries, each with a RegistryKey, a ParentKey and a Name. Changes go
 * through the InsertRegistry, UpdateRegistry and DeleteRegistry procedures. Each public method
 * passes a procedure name, a delegate and the caller's value to TrsGenericConnectCommand1Param,
 * and the delegate binds RegistryKey, ParentKey and Name in that order before running the command.
 * GetDbProvider decides how AddNewDelegate reads the new key and whether OpenRegistry uses inline
 * SQL or a stored procedure.
 */
using System;
using System.Data;
using System.Data.OleDb;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// File Name - RegistryDBAccess.cs
    /// Namespace - VELTATIA.TRS.WCF.DB.Base
    /// Class Name - RegistryDBAccess.
    /// </summary>
    public class RegistryDBAccess : DBAccess, IRegistryDBAccess
    {

        #region public methods

        //log object instantiation.
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        override public string Name
        {
            // Constant name returned through the DBAccess.Name override.
            get { return "REGISTRY"; }
        }

        /// <summary>
        /// Adds the new delegate.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">The exception.</exception>
        protected long? AddNewDelegate(ITrsDbCommand cmd, VelvovoRegistry param)
        {
            // Returns the new entry's key. How the key is read depends on the provider: through an
            // output parameter for STPLOLEDB and SqlServerDotNet, and from the scalar result for
            // any other provider.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    DbProvider dbProvder = GetDbProvider();
                    if (dbProvder == DbProvider.STPLOLEDB)
                    {
                        // The output parameter is built by hand with DbType Int64 and no name,
                        // seeded with param.RegistryKey. OleDb binds by position, so adding it
                        // first lines it up with the procedure's first argument.
                        OleDbParameter param3 = new OleDbParameter()
                        {
                            Value = param.RegistryKey,
                            Direction = ParameterDirection.Output,
                            DbType = DbType.Int64,
                            SourceColumn = "RegistryKey"
                        };
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = param.ParentKey;
                        cmd.Parameters.Add("Name", OleDbType.LongVarWChar, 256, "Name").Value = param.Name;

                        // The scalar result is ignored on this path; only the output parameter is
                        // read afterwards.
                        cmd.ExecuteScalar();
                        // Parsing the value's text accepts whatever integer type comes back; for
                        // example, a boxed int 42 gives "42" and then 42L.
                        if ((param3.Value != null))
                            return long.Parse(param3.Value.ToString());
                        else
                            return new Nullable<long>();
                    }
                    else if (dbProvder == DbProvider.SqlServerDotNet)
                    {
                        // Same output-parameter approach, but the parameter is created through
                        // Parameters.Add with a name and no seed value. The row count from
                        // ExecuteNonQuery is not used.
                        IDbDataParameter registryKeyParam = cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey");
                        registryKeyParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = param.ParentKey;
                        cmd.Parameters.Add("Name", OleDbType.LongVarWChar, 256, "Name").Value = param.Name;

                        cmd.ExecuteNonQuery();
                        if ((registryKeyParam.Value != null))
                            return long.Parse(registryKeyParam.Value.ToString());
                        else
                            return new Nullable<long>();
                    }
                    else
                    {
                        // For any other provider, RegistryKey is sent as an input with the
                        // caller's value. The new key is taken from the first column of the first
                        // row the procedure returns.
                        cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = param.RegistryKey;
                        cmd.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = param.ParentKey;
                        cmd.Parameters.Add("Name", OleDbType.LongVarWChar, 256, "Name").Value = param.Name;

                        object id = cmd.ExecuteScalar();
                        // ExecuteScalar gives null when no row comes back, and that becomes a null
                        // long?.
                        if ((id != null))
                            return long.Parse(id.ToString());
                        else
                            return new Nullable<long>();
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the delegate.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="param">The registry entry.</param>
        /// <returns>
        /// A long or null
        /// </returns>
        protected long? UpdateDelegate(ITrsDbCommand cmd, VelvovoRegistry param)
        {
            // Binds the three columns in insert order and returns the affected-row count as long?.
            // Name is bound as VarWChar here but as LongVarWChar in AddNewDelegate, both with size
            // 256.
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = param.RegistryKey;
                    cmd.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = param.ParentKey;
                    cmd.Parameters.Add("Name", OleDbType.VarWChar, 256, "Name").Value = param.Name;
                    return cmd.ExecuteNonQuery();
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
        /// Deletes the delegate.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="param">The registry key.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">The exception.</exception>
        protected long? DeleteDelegate(ITrsDbCommand cmd, long param)
        {
            // DeleteRegistry receives the same three parameters as the other procedures. Only
            // RegistryKey carries the caller's value, while ParentKey and Name are always bound to
            // 0 and an empty string.
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = param;
                    cmd.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = 0;
                    cmd.Parameters.Add("Name", OleDbType.VarWChar, 256, "Name").Value = string.Empty;
                    // Returns the affected-row count from ExecuteNonQuery as long?.
                    return cmd.ExecuteNonQuery();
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
        /// Opens the registry.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception">The exception.</exception>
        public DataSet OpenRegistry()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside OpenRegistry");
            using (LogTimerFactory.DatabaseRunTimer(Log, "OpenRegistry"))
            {
                try
                {
                    DataSet ds = new DataSet();
                    DbProvider dbProvder = GetDbProvider();
                    // STPLOLEDB and SqlServerDotNet both read with inline SQL; any other provider
                    // calls the OpenRegistry stored procedure instead.
                    if (dbProvder == DbProvider.STPLOLEDB || dbProvder == DbProvider.SqlServerDotNet )
                    {
                        // Renames the columns to Id, ParentId and Name, so each row points to its
                        // parent through ParentId. The whole table is read without a filter.
                        string sqlCommand = "SELECT RegistryKey AS Id, ParentKey As ParentId, Name AS Name FROM VELVOVO_Registry";
                        ds.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.Text, sqlCommand, QueryTableDelegate, "VelvovoRegistry"));
                    }
                    else
                    {
                        // Passes the same "VelvovoRegistry" argument as the inline branch, so both
                        // branches add one table the same way.
                        ds.Tables.Add(TrsGenericConnectCommand1Param("Query", CommandType.StoredProcedure, "OpenRegistry", QueryTableDelegate, "VelvovoRegistry"));
                    }

                    // The returned set holds exactly one table, whichever branch ran.
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("OpenRegistry threw exception", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("OpenRegistry threw exception", ex.Message);
                    // Callers get only the CustomErrorDetail text; the original exception stays in
                    // the log.
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Enter the new object into the repository.  Once saved, subsequent calls to Find should return the newly saved object.
        /// </summary>
        /// <param name="param">The registry entry.</param>
        /// <returns>
        /// A long or null
        /// </returns>
        /// <exception cref="System.Exception">The exception.</exception>
        public long? AddNew(VelvovoRegistry param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // AddNewDelegate chooses its parameter binding from the provider, so this
                    // single call covers all three branches.
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "InsertRegistry", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Finds the specified object by using the primary key.
        /// </summary>
        /// <param name="param">The Key.</param>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public VelvovoRegistry Find(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        /// <param name="param">The Key.</param>
        /// <returns></returns>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // Passes only the key; DeleteDelegate supplies the fixed ParentKey and Name
                    // values.
                    return TrsGenericConnectCommand1Param("Delete", CommandType.StoredProcedure, "DeleteRegistry", DeleteDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Updates the object.
        /// </summary>
        /// <param name="param">The registry entry.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">The exception.</exception>
        public long? Update(VelvovoRegistry param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Returns the affected-row count that UpdateDelegate reads from
                    // UpdateRegistry.
                    return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure, "UpdateRegistry", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        #endregion public methods

    }
}
