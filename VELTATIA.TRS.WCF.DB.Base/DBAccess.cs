using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;
using Npgsql;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Base of every DB access class: opens a connection from the "ConnectionStrings:TRS50" setting
    /// for each call, hands the delegate a command, and closes it again. The numbered
    /// Query*/Execute* methods of IDBAccess are virtual; a DB access class overrides those it serves.
    /// </summary>
    public abstract class DBAccess : IDBAccess, IDisposable
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _connectionString;

        #region MEMBERS

        /// <summary>
        /// The table name the class serves, used in log lines.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Read once; an encrypted setting is decrypted as AppConfigBusiness does.
        /// </summary>
        protected string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(_connectionString))
                {
                    if (AppSetting.IsConnectionStringEncrypted)
                    {
                        IEncodeString encodeString = CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.Rijndael, AppSetting.ConnectionString, true);
                        _connectionString = encodeString.DecryptValue.Replace("\\\\", "\\");
                    }
                    else
                    {
                        _connectionString = AppSetting.ConnectionString;
                    }
                }

                return _connectionString;
            }
        }

        #endregion

        #region PROVIDER

        /// <summary>
        /// Same rules as AppConfigBusiness.GetDbProvider: the first compare string found in the
        /// connection string wins, Oracle and SQL Server after position 0, PostgreSQL anywhere.
        /// Unset compare strings fall back to the OLE DB provider names and Npgsql's "Host=".
        /// </summary>
        public DbProvider GetDbProvider()
        {
            return DetectProvider(ConnectionString,
                AppSetting.OracleDbProviderCompareName,
                AppSetting.SQLDbProviderCompareName,
                AppSetting.PostgreSQLDbProviderCompareName);
        }

        public static DbProvider DetectProvider(string connectionString, string oracleName, string sqlName, string postgreSqlName)
        {
            if (string.IsNullOrEmpty(connectionString))
                return DbProvider.UNKNOWN;
            if (connectionString.IndexOf(string.IsNullOrEmpty(oracleName) ? "OraOLEDB" : oracleName, StringComparison.OrdinalIgnoreCase) > 0)
                return DbProvider.Oracle;
            if (connectionString.IndexOf(string.IsNullOrEmpty(sqlName) ? "SQLOLEDB" : sqlName, StringComparison.OrdinalIgnoreCase) > 0)
                return DbProvider.SqlServer;
            if (connectionString.IndexOf(string.IsNullOrEmpty(postgreSqlName) ? "Host=" : postgreSqlName, StringComparison.OrdinalIgnoreCase) >= 0)
                return DbProvider.PostgreSQL;
            return DbProvider.UNKNOWN;
        }

        /// <summary>
        /// The connection for the detected provider: Npgsql for PostgreSQL, OLE DB (Windows only)
        /// for Oracle and SQL Server.
        /// </summary>
        protected DbConnection CreateConnection()
        {
            DbProvider provider = GetDbProvider();
            switch (provider)
            {
                case DbProvider.PostgreSQL:
                    return new NpgsqlConnection(ConnectionString);
                case DbProvider.Oracle:
                case DbProvider.SqlServer:
                    return new OleDbConnection(ConnectionString);
                default:
                    throw new InvalidOperationException("No database provider found in connection string setting ConnectionStrings:TRS50");
            }
        }

        /// <summary>
        /// A date as a SQL literal of the provider, for SQL text built with String.Format.
        /// </summary>
        protected string CreateDateString(DbProvider provider, DateTime date)
        {
            string text = date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (provider == DbProvider.Oracle)
                return string.Format("TO_DATE('{0}', 'YYYY-MM-DD HH24:MI:SS')", text);
            if (provider == DbProvider.PostgreSQL)
                return string.Format("TIMESTAMP '{0}'", text);
            return string.Format("CONVERT(datetime, '{0}', 120)", text);
        }

        #endregion

        #region TrsGenericDelegates

        protected R TrsGenericConnectCommand<R>(string methodName, CommandType commandType, string commandText, TrsGenericDelegate<R> method)
        {
            return TrsGenericConnectCommand1Param<R, object>(methodName, commandType, commandText, (cmd, param) => method(cmd), null);
        }

        /// <summary>
        /// Opens a connection, runs the delegate on a command of the given type and text, and
        /// closes the connection, whatever the delegate does.
        /// </summary>
        protected R TrsGenericConnectCommand1Param<R, P>(string methodName, CommandType commandType, string commandText, TrsGenericDelegate1Param<R, P> method, P param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, Name + "." + methodName))
            {
                using (DbConnection connection = CreateConnection())
                {
                    connection.Open();
                    DbCommand command = connection.CreateCommand();
                    command.CommandTimeout = AppSetting.TrsDbCommandTimeout;
                    using (ITrsDbCommand trsCommand = new TrsDbCommand(command, commandType, commandText))
                    {
                        if (Log.IsDebugEnabled) Log.Debug(Name + "." + methodName + ": " + commandText);
                        return method(trsCommand, param);
                    }
                }
            }
        }

        /// <summary>
        /// The values comma-separated, for an IN (...) list of keys.
        /// </summary>
        protected static string ToString<T>(IEnumerable<T> values)
        {
            return string.Join(",", values);
        }

        /// <summary>
        /// Sets the parameter to value, or to nullValue when value is null.
        /// </summary>
        public void AssignValue(IDbDataParameter parameter, object value, object nullValue)
        {
            parameter.Value = value ?? nullValue;
        }

        /// <summary>
        /// Runs a text command whose "?" markers take the values in order (text as text, dates as
        /// timestamps, nulls untyped for the server to infer, the rest as numbers) and reads its rows
        /// into a table of the given name.
        /// </summary>
        protected DataTable QueryTable(string methodName, string sql, string tableName, params object[] values)
        {
            return TrsGenericConnectCommand1Param<DataTable, object[]>(methodName, CommandType.Text, sql, (cmd, param) =>
            {
                for (int i = 0; i < param.Length; i++)
                {
                    OleDbType type = param[i] == null || param[i] is DBNull ? OleDbType.Empty : param[i] is string ? OleDbType.VarWChar : param[i] is DateTime ? OleDbType.Date : OleDbType.BigInt;
                    cmd.Parameters.Add("p" + i, type).Value = param[i] ?? DBNull.Value;
                }
                return QueryTableDelegate(cmd, tableName);
            }, values);
        }

        /// <summary>
        /// Runs a text command given as a format whose items ({0}, {1}, ..., bare or in single quotes)
        /// stand for values: each item becomes a "?" marker bound to its value, as QueryTable binds.
        /// </summary>
        protected DataTable QueryFormat(string methodName, string format, string tableName, params object[] values)
        {
            List<object> bound = new List<object>();
            string sql = Regex.Replace(format, @"('?)\{(\d+)\}\1", m => { bound.Add(values[int.Parse(m.Groups[2].Value)]); return "?"; });
            return QueryTable(methodName, sql, tableName, bound.ToArray());
        }

        /// <summary>
        /// Reads the command's rows into a table of the given name.
        /// </summary>
        protected DataTable QueryTableDelegate(ITrsDbCommand cmd, string tableName)
        {
            DataTable table = new DataTable(tableName);
            using (IDataReader reader = cmd.ExecuteReader())
            {
                table.Load(reader);
            }
            // Npgsql reports the columns of expressions (sub-selects) read-only, and Load keeps that;
            // callers fill such columns in (SubmissionDBAccess defaults the Primary* ones).
            foreach (DataColumn column in table.Columns) column.ReadOnly = false;

            return table;
        }

        protected object ExecuteScalarQueryDelegate(ITrsDbCommand cmd)
        {
            return cmd.ExecuteScalar();
        }

        protected int ExecuteNoneQueryDelegate(ITrsDbCommand cmd)
        {
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds the object's parameters in list order; an empty value is sent as NULL.
        /// </summary>
        private static void AddParameters(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            if (paramObject?.ParameterList == null)
                return;

            foreach (DBParameter param in paramObject.ParameterList)
            {
                cmd.Parameters.Add(param.Name, param.Type, param.Size, param.SourceColumn).Value =
                    param.Value == null || string.IsNullOrEmpty(param.Value.ToString()) ? DBNull.Value : param.Value;
            }
        }

        public DataTable QueryTableDelegateWithParamObject(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            AddParameters(cmd, paramObject);
            return QueryTableDelegate(cmd, paramObject?.TableName);
        }

        public object ExecuteScalarQueryDelegateWithParamObject(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            AddParameters(cmd, paramObject);
            return cmd.ExecuteScalar();
        }

        public int ExecuteNoneQueryDelegateWithParamObject(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            AddParameters(cmd, paramObject);
            return cmd.ExecuteNonQuery();
        }

        #endregion

        #region IDBAccess

        /// <summary>
        /// The database server's clock, so that every writer stamps rows with one time.
        /// </summary>
        public virtual DateTime GetCurrentDateTime()
        {
            DbProvider provider = GetDbProvider();
            string sql = provider == DbProvider.Oracle ? "SELECT SYSDATE FROM DUAL"
                : provider == DbProvider.SqlServer ? "SELECT GETDATE()"
                : "SELECT LOCALTIMESTAMP";
            return Convert.ToDateTime(TrsGenericConnectCommand("GetCurrentDateTime", CommandType.Text, sql, ExecuteScalarQueryDelegate));
        }

        /// <summary>
        /// Echoes the message, so a caller can tell the service answers.
        /// </summary>
        public virtual string ServiceIsAlive(string msg)
        {
            return msg;
        }

        public virtual TrsVersionResponse GetTrsVersions()
        {
            TrsVersionResponse response = new TrsVersionResponse();
            response.SetErrorMessage("Not yet implemented");
            return response;
        }

        public virtual long AddNewObject(IDictionary<string, object> param)
        {
            throw new NotImplementedException();
        }

        public virtual long UpdateObject(IDictionary<string, object> param)
        {
            throw new NotImplementedException();
        }

        public virtual long DeleteObject(IDictionary<string, object> param)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query1ArrayList(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query2ArrayList(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query3ArrayList(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query4ArrayList(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query5ArrayList(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query6ArrayList(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query7ArrayList(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Query8ArrayList(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query1Bool(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query2Bool(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query3Bool(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query4Bool(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query5Bool(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query6Bool(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query7Bool(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual bool Query8Bool(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual int Query1Int32(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual int Query2Int32(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual int Query3Int32(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual int Query4Int32(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual int Query5Int32(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual int Query6Int32(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual int Query7Int32(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual int Query8Int32(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual long Query1Int64(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual long Query2Int64(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual long Query3Int64(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual long Query4Int64(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual long Query5Int64(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual long Query6Int64(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual long Query7Int64(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual long Query8Int64(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query1Long(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query2Long(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query3Long(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query4Long(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query5Long(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query6Long(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query7Long(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual long? Query8Long(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query1DataSet(object param)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query2DataSet(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query3DataSet(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query5DataSet(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query6DataSet(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query7DataSet(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Query8DataSet(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query1DataTable(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query2DataTable(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query3DataTable(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query4DataTable(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query5DataTable(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query6DataTable(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query7DataTable(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Query8DataTable(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query1IDictionary(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query2IDictionary(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query3IDictionary(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query4IDictionary(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query5IDictionary(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query6IDictionary(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query7IDictionary(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Query8IDictionary(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute1ArrayList(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute2ArrayList(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute3ArrayList(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute4ArrayList(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute5ArrayList(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute6ArrayList(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute7ArrayList(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList Execute8ArrayList(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteScalarArrayList(object param)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteNonQueryArrayList(object param)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery1ArrayList(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery2ArrayList(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery3ArrayList(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery4ArrayList(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery5ArrayList(QueryType queryType, object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery6ArrayList(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery7ArrayList(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList ExecuteQuery8ArrayList(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute1Bool(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute2Bool(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute3Bool(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute4Bool(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute5Bool(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute6Bool(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute7Bool(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual bool Execute8Bool(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteScalarBool(object param)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteNonQueryBool(object param)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery1Bool(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery2Bool(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery3Bool(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery4Bool(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery5Bool(QueryType queryType, object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery6Bool(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery7Bool(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExecuteQuery8Bool(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute1Int32(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute2Int32(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute3Int32(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute4Int32(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute5Int32(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute6Int32(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute7Int32(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual int Execute8Int32(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteScalarInt32(object param)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteNonQueryInt32(object param)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery1Int32(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery2Int32(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery3Int32(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery4Int32(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery5Int32(QueryType queryType, object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery6Int32(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery7Int32(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual int ExecuteQuery8Int32(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute1Int64(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute2Int64(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute3Int64(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute4Int64(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute5Int64(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute6Int64(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute7Int64(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual long Execute8Int64(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteScalarInt64(object param)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteNonQueryInt64(object param)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery1Int64(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery2Int64(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery3Int64(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery4Int64(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery5Int64(QueryType queryType, object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery6Int64(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery7Int64(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual long ExecuteQuery8Int64(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute1DataSet(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute2DataSet(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute3DataSet(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute4DataSet(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute5DataSet(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute6DataSet(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute7DataSet(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet Execute8DataSet(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteScalarDataSet(object param)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteNonQueryDataSet(object param)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery1DataSet(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery2DataSet(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery3DataSet(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery4DataSet(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery5DataSet(QueryType queryType, object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery6DataSet(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery7DataSet(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet ExecuteQuery8DataSet(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute1DataTable(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute2DataTable(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute3DataTable(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute4DataTable(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute5DataTable(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute6DataTable(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute7DataTable(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Execute8DataTable(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteScalarDataTable(object param)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteNonQueryDataTable(object param)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery1DataTable(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery2DataTable(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery3DataTable(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery4DataTable(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery5DataTable(QueryType queryType, object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery6DataTable(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery7DataTable(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable ExecuteQuery8DataTable(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute1IDictionary(object param0)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute2IDictionary(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute3IDictionary(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute4IDictionary(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute5IDictionary(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute6IDictionary(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute7IDictionary(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> Execute8IDictionary(object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteScalarIDictionary(object param)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteNonQueryIDictionary(object param)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery1IDictionary(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery2IDictionary(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery3IDictionary(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery4IDictionary(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery5IDictionary(QueryType queryType, object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery6IDictionary(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery7IDictionary(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public virtual IDictionary<string, object> ExecuteQuery8IDictionary(QueryType queryType, object param0, object param1, object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet QueryMetadata2DataSet(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public virtual long QueryAttachDetachSubmision(long submissionKey, long isDetached)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet QueryGetListProcessWithAppID(string appID, string stringSubID)
        {
            throw new NotImplementedException();
        }

        public virtual bool QueryUpdatedProcessLog(long jobID, long appID, long seqID)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet QueryProcessLogByLeafID(long appID, long subID, string leafID)
        {
            throw new NotImplementedException();
        }

        public virtual long? GetLeafFromHRefFolderNodeTemplateId(long submissionId, string href, string folderNodeTemplateId)
        {
            throw new NotImplementedException();
        }

        public virtual long? UpdateStatusByDmsRenditionKey(long dmsRenditionKey, string status)
        {
            throw new NotImplementedException();
        }

        public virtual DataSet GetFullOptimizedApplicationByKey(object param0, string userKey = null)
        {
            throw new NotImplementedException();
        }
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
