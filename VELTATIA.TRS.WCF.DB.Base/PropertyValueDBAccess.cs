/*
 * Reads and writes rows of the VELVOVO_PropertyValue table that belong to a tree of properties.
 * Each public method starts a timer and passes a command text or stored procedure name, together
 * with one of the protected delegates, to the inherited TrsGenericConnectCommand1Param. Each
 * delegate fills the ITrsDbCommand it receives with parameters and runs it. Parameters are added
 * in a fixed order (PropertyValueKey, PropertyKey, Name, TypeCode, Value), which matters because
 * OleDb binds by position rather than by name. Reads and inserts pick a different query or
 * output-parameter layout depending on the provider that GetDbProvider reports.
 */
using System;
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
    /// <summary>
    /// Data access for VELVOVO_PropertyValue. Oracle and PostgreSQL take their own paths (text queries
    /// for reads, output parameters for inserts), and other providers go through stored procedures.
    /// Every public method logs and times itself, and rethrows failures as a plain Exception.
    /// </summary>
    public class PropertyValueDBAccess : DBAccess, IPropertyValueDBAccess
    {
        #region Private Properties

        /// <summary>
        /// One logger for the whole class, named after the type that declares this field, and
        /// shared by every public method and delegate here.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Public Properties
        /// <summary>
        /// Fixed identifier for this accessor, returned unchanged on every call whatever the
        /// provider.
        /// </summary>
        public override string Name
        {
            get { return "PROPERTYVALUE"; }
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Retrieves the PropertyValue data for the given property from the database.
        /// </summary>
        /// <param name="readCommand"></param>
        /// <param name="propertykey"></param>
        /// <returns></returns>
        protected DataSet OpenPropertyValueDelegate(ITrsDbCommand readCommand, int propertykey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside OpenPropertyValueDelegate");
            // The timer is disposed when the block ends, including when the catch rethrows, so
            // failed runs are timed as well.
            using (LogTimerFactory.DatabaseRunTimer(Log, "OpenPropertyValueDelegate"))
            {
                try
                {
                    var result = new DataSet();
                    // This single parameter is all that SPOpenPropertyValue receives; the int key
                    // is widened to a BigInt value.
                    readCommand.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value = propertykey;
                    var dataReader = readCommand.ExecuteReader();
                    // Load reads the reader to the end and takes its columns from the procedure's
                    // result. This table is named VelvovoPropertyValue, while the text-query paths
                    // in OpenPropertyValue pass the string VELVOVO_PropertyValue.
                    var PropertyValue = new DataTable("VelvovoPropertyValue");
                    PropertyValue.Load(dataReader);
                    result.Tables.Add(PropertyValue);
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("OpenPropertyValueDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds a record to the PropertyValue table.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected long? AddNewDelegate(ITrsDbCommand command, VelvovoPropertyValue param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The provider is read once and decides only the parameter layout; every
                    // provider runs the same SPInsertPropertyValue command that AddNew sets up.
                    var dbProvider = this.GetDbProvider();
                    if (dbProvider == DbProvider.OracleDbProvider)
                    {
                        // Oracle returns the new key through an output parameter. It is added
                        // first so that it binds to the procedure's first position. Its seeded
                        // Value is the incoming PropertyValueKey, which is replaced by what the
                        // procedure returns.
                        var param_out = new OleDbParameter
                        {
                            Value = param.PropertyValueKey,
                            Direction = ParameterDirection.Output,
                            DbType = DbType.Int64,
                            SourceColumn = "PropertyValueKey"
                        };
                        command.Parameters.Add(param_out);
                        command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value =
                            param.PropertyKey;
                        command.Parameters.Add("Name", OleDbType.VarWChar, 2000, "Name").Value =
                            param.Name;
                        command.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value =
                            param.TypeCode;
                        command.Parameters.Add("Value", OleDbType.VarWChar, 2000, "Value").Value =
                            param.Value;

                        // The scalar result is discarded and the key is read from param_out after
                        // execution. A DBNull output is not null, so it reaches long.Parse as an
                        // empty string and throws FormatException, which the catch logs and
                        // rethrows.
                        command.ExecuteScalar();
                        if (param_out.Value != null)
                            return long.Parse(param_out.Value.ToString());
                        else
                            return null;
                    }
                    else if (dbProvider == DbProvider.Postgres_16_DbProvider)
                    {
                        // PostgreSQL also takes the key as a first-position output parameter, but
                        // with no seeded value. It uses ExecuteNonQuery because only the output
                        // parameter is read.
                        var outparam = command.Parameters.Add("PropertyValueKey", OleDbType.BigInt, 0,
                            "PropertyValueKey");
                        outparam.Direction = System.Data.ParameterDirection.Output;
                        command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value =
                            param.PropertyKey;
                        command.Parameters.Add("Name", OleDbType.VarWChar, 2000, "Name").Value =
                            param.Name;
                        command.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value =
                            param.TypeCode;
                        command.Parameters.Add("Value", OleDbType.VarWChar, 2000, "Value").Value =
                            param.Value;

                        command.ExecuteNonQuery();
                        if (outparam.Value != null)
                            return long.Parse(outparam.Value.ToString());
                        else
                            return null;
                    }
                    else
                        command.Parameters.Add("PropertyValueKey", OleDbType.BigInt, 0, "PropertyValueKey").Value =
                            param.PropertyValueKey;
                    // The else above covers only the PropertyValueKey line. Both the Oracle and
                    // PostgreSQL branches return, though, so this line and the ones below run only
                    // for other providers, where the key is passed as an ordinary input in first
                    // position.
                    command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value =
                        param.PropertyKey;
                    command.Parameters.Add("Name", OleDbType.VarWChar, 2000, "Name").Value =
                        param.Name;
                    command.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value =
                        param.TypeCode;
                    command.Parameters.Add("Value", OleDbType.VarWChar, 2000, "Value").Value =
                        param.Value;

                    // Other providers return the new key as the scalar result; for example, a
                    // result of 42 becomes 42L through its string form. A null result throws
                    // NullReferenceException here.
                    return long.Parse(command.ExecuteScalar().ToString());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Inside AddNewDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates a record in the PropertyValue table.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected long? UpdateDelegate(ITrsDbCommand command, VelvovoPropertyValue param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // Every provider gets the same five inputs in this order, with no output
                    // parameter; the row key is passed as an ordinary input.
                    command.Parameters.Add("PropertyValueKey", OleDbType.BigInt, 0, "PropertyValueKey").Value =
                        param.PropertyValueKey;
                    command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value =
                        param.PropertyKey;
                    command.Parameters.Add("Name", OleDbType.VarWChar, 2000, "Name").Value =
                        param.Name;
                    command.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value =
                        param.TypeCode;
                    command.Parameters.Add("Value", OleDbType.VarWChar, 2000, "Value").Value =
                        param.Value;

                    // The int row count from ExecuteNonQuery becomes the long? result, so this
                    // path never yields null.
                    return command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Inside UpdateDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes a record from the PropertyValue table.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected long? DeleteDelegate(ITrsDbCommand command, long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    // Only the key comes from the caller. The other four values are fixed
                    // placeholders of 0 and the empty string, so the command gets the same five
                    // positional parameters as the insert and update paths; for example,
                    // Delete(17) sends 17, 0, "", 0, "".
                    command.Parameters.Add("PropertyValueKey", OleDbType.BigInt, 0, "PropertyValueKey").Value =
                        param;
                    command.Parameters.Add("PropertyKey", OleDbType.BigInt, 0, "PropertyKey").Value =
                        0;
                    command.Parameters.Add("Name", OleDbType.VarWChar, 2000, "Name").Value =
                        string.Empty;
                    command.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value =
                        0;
                    command.Parameters.Add("Value", OleDbType.VarWChar, 2000, "Value").Value =
                        string.Empty;

                    return command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Inside DeleteDelegate threw exception: ", e);
                    throw;
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Retrieves the PropertyValue data of the given property, its ancestors and its descendants
        /// from the database.
        /// </summary>
        /// <param name="propertykey"></param>
        /// <returns></returns>
        public DataSet OpenPropertyValue(int propertykey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside OpenPropertyValue");
            using (LogTimerFactory.DatabaseRunTimer(Log, "OpenPropertyValue"))
            {
                try
                {
                    // The provider picks between a recursive text query and the
                    // SPOpenPropertyValue procedure; both text paths build their single table
                    // through the inherited QueryTableDelegate.
                    var dbProvider = this.GetDbProvider();
                    if (dbProvider == DbProvider.OracleDbProvider)
                    {
                        var ds = new DataSet();
                        // Unions two hierarchical walks from the same start key: the first follows
                        // ParentKey upward to every ancestor, the second follows children downward
                        // to every descendant. UNION drops the start key's second copy, so for
                        // property 5 with parent 2 and child 9, the values of properties 2, 5 and
                        // 9 come back. The int key is formatted straight into the text, the
                        // columns are renamed Id and KeyId, and unlike the PostgreSQL query there
                        // is no ORDER BY.
                        string sql =
                            string.Format(@"SELECT PropertyValue.PropertyValueKey AS Id, PropertyValue.PropertyKey As KeyId, PropertyValue.Name, PropertyValue.TypeCode, PropertyValue.Value
                                            FROM VELVOVO_PropertyValue PropertyValue
                                            WHERE PropertyValue.PropertyKey IN
                                            (
                                            SELECT Key.PropertyKey
                                                FROM VELVOVO_Property Key
                                                CONNECT BY PRIOR Key.ParentKey = Key.PropertyKey
                                                START WITH Key.PropertyKey = {0}
                                            UNION
                                            SELECT Key.PropertyKey
                                                FROM VELVOVO_Property Key
                                                CONNECT BY PRIOR Key.PropertyKey = Key.ParentKey
                                                START WITH Key.PropertyKey = {1}
                                            )", propertykey, propertykey);
                        // The returned DataTable goes into a fresh DataSet, so callers get the
                        // same container type as from the stored-procedure path.
                        ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("OpenPropertyValue",
                                CommandType.Text, sql,
                                QueryTableDelegate, "VELVOVO_PropertyValue"));
                        return ds;
                    }
                    else if (dbProvider == DbProvider.Postgres_16_DbProvider)
                    {
                        var ds = new DataSet();
                        // Builds the same key set as the Oracle query with two recursive CTEs. CTE
                        // a climbs by joining each row's ParentKey to the parent's PropertyKey,
                        // and b descends by joining each row's PropertyKey to its children's
                        // ParentKey. The outer UNION removes the start key that both find, and
                        // rows are ordered by Id.
                        string sql =
                            string.Format(@"SELECT PropertyValue.PropertyValueKey AS Id, PropertyValue.PropertyKey As KeyId, PropertyValue.Name, PropertyValue.TypeCode, PropertyValue.Value
                                                            FROM VELVOVO_PropertyValue PropertyValue
                                                            WHERE PropertyValue.PropertyKey IN
                                                            (
                                                            (WITH RECURSIVE a AS (
                                                            SELECT Key.PropertyKey as PropertyKey, Key.ParentKey as ParentKey
                                                            FROM VELVOVO_Property Key
                                                            WHERE Key.PropertyKey = {0}
                                                        UNION ALL
                                                            SELECT d.PropertyKey, d.ParentKey
                                                            FROM VELVOVO_Property d
                                                            JOIN a ON a.ParentKey = d.PropertyKey )
                                                            SELECT PropertyKey FROM a)
                                                        UNION
                                                            (WITH RECURSIVE b AS (
                                                            SELECT Key.PropertyKey as PropertyKey, Key.ParentKey as ParentKey
                                                            FROM VELVOVO_Property Key
                                                            WHERE Key.PropertyKey = {1}
                                                            UNION ALL
                                                            SELECT d.PropertyKey, d.ParentKey
                                                            FROM VELVOVO_Property d
                                                            JOIN b ON b.PropertyKey = d.ParentKey )
                                                            SELECT PropertyKey FROM b)
                                                        ) ORDER BY ID", propertykey, propertykey);
                        ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("OpenPropertyValue",
                            CommandType.Text, sql,
                            QueryTableDelegate, "VELVOVO_PropertyValue"));
                        return ds;
                    }
                    else
                        return
                            TrsGenericConnectCommand1Param<DataSet, int>("OpenPropertyValue",
                                CommandType.StoredProcedure,
                                "SPOpenPropertyValue", OpenPropertyValueDelegate, propertykey);
                }
                catch (Exception e)
                {
                    // This catch handles failures from every provider branch. The new Exception
                    // carries only the CustomErrorDetail text built from e.Message and has no
                    // inner exception, so the original type and stack trace survive only in this
                    // log entry.
                    if (Log.IsErrorEnabled) Log.Error("OpenPropertyValue threw exception: ", e);
                    var customError = new CustomErrorDetail("OpenPropertyValue threw exception",
                        e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        /// <summary>
        /// Replaces a value text everywhere in VELVOVO_PropertyValue, across all properties. Rows whose
        /// value equals param0 get param1, e.g. ("old", "new") runs "set value = 'new' where value
        /// = 'old'". A null argument counts as an empty string. Non-string arguments fail the cast.
        /// Returns the number of rows changed.
        /// </summary>
        public override long Execute2Int64(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute2Int64");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2Int64"))
            {
                try
                {
                    string[] names;
                    // The casts run before any database work, so a wrong argument type raises
                    // InvalidCastException, which the catch below wraps like any other failure.
                    string stringv1 = (string)param0;
                    string stringv2 = (string)param1;
                    // OleDb fills the ? markers by position, so the new value must come first and
                    // the old value second; names holds them in that order, swapped from the
                    // argument order.
                    string sql = "update velvovo_propertyvalue set value = ? where value = ?";
                    names = new string[2] { stringv2 ?? "", stringv1 ?? "" };
                    return TrsGenericConnectCommand1Param<long, string[]>(
                                "Execute2Int64", CommandType.Text, sql,
                                Execute2Int64Delegate, names);

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2Int64 threw exception: ", e);
                    var customError = new CustomErrorDetail("Execute2Int64 threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        /// <summary>
        /// Binds names[0] to the SET marker and names[1] to the WHERE marker. Both parameters share
        /// the name Value, which has no effect because binding is positional. Expects an array of
        /// at least two entries, as Execute2Int64 builds, and returns the ExecuteNonQuery count
        /// widened to long.
        /// </summary>
        protected long Execute2Int64Delegate(ITrsDbCommand updateCommand, string[] names)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2Int64Delegate"))
            {
                try
                {
                    updateCommand.Parameters.Add("Value", OleDbType.VarWChar, 2000, "Value").Value = names[0];
                    updateCommand.Parameters.Add("Value", OleDbType.VarWChar, 2000, "Value").Value = names[1];

                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2Int64Delegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds a record to the PropertyValue table.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? AddNew(VelvovoPropertyValue param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Every provider goes through SPInsertPropertyValue as a stored procedure, and
                    // AddNewDelegate only changes how the key is bound and read back. A null
                    // result can come only from the Oracle and PostgreSQL output-parameter paths.
                    return TrsGenericConnectCommand1Param<long?, VelvovoPropertyValue>("AddNew",
                        CommandType.StoredProcedure,
                        "SPInsertPropertyValue", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception", e);
                    var customError = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Finding a single PropertyValue is not supported.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public VelvovoPropertyValue Find(long param)
        {
            // Throws at once for every key, before any logging, timing or connection.
            throw new NotSupportedException("Find is not supported for property values.");
        }

        /// <summary>
        /// Updates a record in the PropertyValue table.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? Update(VelvovoPropertyValue param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // There is no provider branch here: all providers run SPUpdatePropertyValue
                    // through UpdateDelegate.
                    return TrsGenericConnectCommand1Param<long?, VelvovoPropertyValue>("Update",
                        CommandType.StoredProcedure,
                        "SPUpdatePropertyValue", UpdateDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception", e);
                    var customError = new CustomErrorDetail("Update threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes a record from the PropertyValue table.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // All providers run SPDeletePropertyValue, and the result is the row count
                    // that DeleteDelegate returns from ExecuteNonQuery.
                    return TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure,
                        "SPDeletePropertyValue", DeleteDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception", e);
                    var customError = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        #endregion
    }
}
