/*
 * Runs the viewer's SQL on PostgreSQL over one connection that a session opens lazily and, outside
 * a transaction, drops after every statement. Each Execute method hands its command to Prepare,
 * which opens the connection if needed, begins a transaction for a transactional session, rewrites
 * "?" markers to $1, $2, ... (or wraps a procedure name in SELECT * FROM name(...)) and binds the
 * input parameters by position; a finally block then calls Release. In a transactional session the
 * connection and transaction are shared across calls until HandleTransaction or Rollback, and
 * Dispose rolls back one still pending.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.DataAccess
{
    /// <summary>
    /// The viewer's database session on PostgreSQL. SQL text keeps the "?" placeholders the
    /// viewer writes; they are bound in order as PostgreSQL positional parameters ($1, $2, ...).
    /// A stored procedure name is called as a PostgreSQL function with its parameters in order.
    /// With a transaction, every statement runs in it until HandleTransaction (commit) or Rollback.
    /// The connection string is the viewer setting "ConnectionString" (or the program's
    /// connection string "Viewer").
    /// </summary>
    public class AccessDal : IVwrDbAccess
    {
        /// <summary>
        /// Prepare uses it to log each final command text at debug level, and Dispose uses it to
        /// warn about a pending transaction.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The provider name that every VwrDbConnection reports.
        /// </summary>
        public const string POSTGRE = "Postgre";

        /// <summary>
        /// Set at construction and never changed; Prepare reads it to begin a transaction, and
        /// Release reads it to decide whether the connection outlives a statement.
        /// </summary>
        private readonly bool _usingTransaction;
        private readonly string _connectionString;
        /// <summary>
        /// Opened by Prepare on the first statement; it stays null between statements unless the
        /// session uses a transaction.
        /// </summary>
        private DbConnection _connection;
        /// <summary>
        /// Begun by Prepare on the first statement of a transactional session and cleared by
        /// HandleTransaction or Rollback, so the next statement after either one starts a new
        /// transaction.
        /// </summary>
        private DbTransaction _transaction;

        /// <summary>A session without a transaction, as the container builds it (ConnectionManagerBusiness takes one).</summary>
        public AccessDal()
            : this(false)
        {
        }

        public AccessDal(bool usingTransaction)
            : this(usingTransaction, DefaultConnectionString())
        {
        }

        public AccessDal(bool usingTransaction, string connectionString)
        {
            _usingTransaction = usingTransaction;
            _connectionString = connectionString;
        }

        /// <summary>
        /// The program's "Viewer" connection string is passed as the fallback for the viewer
        /// setting "ConnectionString", or an empty string when that entry is missing.
        /// </summary>
        public static string DefaultConnectionString()
        {
            return ViewerAppSettings.GetConfigValue("ConnectionString",
                System.Configuration.ConfigurationManager.ConnectionStrings["Viewer"]?.ConnectionString ?? string.Empty);
        }

        /// <summary>
        /// Returns a separate connection object that shares neither this session's open connection
        /// nor its transaction.
        /// </summary>
        public IVwrDbConnection GetConnectionInstance()
        {
            return new VwrDbConnection(_connectionString);
        }

        public IVwrDbConnection GetConnectionInstance(string connectionString)
        {
            return new VwrDbConnection(connectionString);
        }

        public IVwrDbCommand GetCommandInstance(string commandText)
        {
            return new VwrDbCommand(commandText);
        }

        /// <summary>
        /// The command must be a VwrDbCommand or the cast throws. After the rows are loaded,
        /// ReadOutput copies the output column of the first row into the command, so
        /// GetOuputParamValue reflects this run. Release runs in finally, so even a failing
        /// statement leaves a non-transactional session without a connection.
        /// </summary>
        public DataTable ExecuteQuery(IVwrDbCommand command)
        {
            try
            {
                using (var dbCommand = Prepare((VwrDbCommand)command))
                using (var reader = dbCommand.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    ((VwrDbCommand)command).ReadOutput(table);
                    return table;
                }
            }
            finally
            {
                Release();
            }
        }

        public DataTable ExecuteQuery(string commandText, List<DbParameter> parameters = null)
        {
            return ExecuteQuery(ToCommand(commandText, parameters));
        }

        /// <summary>
        /// A command with an output parameter is run as a query so that its output column can be
        /// read; the result is then always 1, not a count of affected rows.
        /// </summary>
        public int ExecuteNonQuery(IVwrDbCommand command)
        {
            var vwrCommand = (VwrDbCommand)command;
            if (vwrCommand.HasOutput)
            {
                ExecuteQuery(command);
                return 1;
            }
            try
            {
                using (var dbCommand = Prepare(vwrCommand))
                {
                    return dbCommand.ExecuteNonQuery();
                }
            }
            finally
            {
                Release();
            }
        }

        public int ExecuteNonQuery(string commandText, List<DbParameter> parameters = null)
        {
            return ExecuteNonQuery(ToCommand(commandText, parameters));
        }

        /// <summary>
        /// No row or a NULL value gives 0; any other value is converted to int, so a count of 7
        /// returns 7. Text that is not a number, or a value beyond the int range, throws.
        /// </summary>
        public int ExecuteScalar(IVwrDbCommand command)
        {
            try
            {
                using (var dbCommand = Prepare((VwrDbCommand)command))
                {
                    var value = dbCommand.ExecuteScalar();
                    return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
                }
            }
            finally
            {
                Release();
            }
        }

        public int ExecuteScalar(string commandText, List<DbParameter> parameters = null)
        {
            return ExecuteScalar(ToCommand(commandText, parameters));
        }

        /// <summary>
        /// Commits without closing the connection, which stays open for the next statement; that
        /// statement begins a fresh transaction in Prepare. Nothing happens when no transaction is
        /// pending.
        /// </summary>
        public void HandleTransaction()
        {
            _transaction?.Commit();
            _transaction?.Dispose();
            _transaction = null;
        }

        public void Rollback()
        {
            _transaction?.Rollback();
            _transaction?.Dispose();
            _transaction = null;
        }

        /// <summary>
        /// A pending transaction is rolled back before the connection closes, so work not committed
        /// through HandleTransaction is lost when the session is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_transaction != null)
            {
                Log.Warn("A transaction was neither committed nor rolled back; it is rolled back");
                Rollback();
            }
            _connection?.Dispose();
            _connection = null;
        }

        /// <summary>
        /// Parameter names are carried over, but Prepare binds by position only, so the list must
        /// follow the order of the "?" markers in the text; a null list means no parameters.
        /// </summary>
        private static VwrDbCommand ToCommand(string commandText, List<DbParameter> parameters)
        {
            var command = new VwrDbCommand(commandText);
            foreach (var parameter in parameters ?? new List<DbParameter>())
            {
                command.AddParameter(parameter.Name, parameter.Value);
            }
            return command;
        }

        /// <summary>
        /// Without a transaction the session keeps no connection between statements: nothing
        /// disposes the data access objects, so a kept connection never went back to the pool.
        /// </summary>
        private void Release()
        {
            if (!_usingTransaction)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        private DbCommand Prepare(VwrDbCommand command)
        {
            // The connection comes from the shared Npgsql factory and is opened here rather than
            // in the constructor, so building a session costs no round trip.
            if (_connection == null)
            {
                _connection = VwrDbConnection.Factory.CreateConnection();
                _connection.ConnectionString = _connectionString;
                _connection.Open();
            }
            if (_usingTransaction && _transaction == null)
            {
                _transaction = _connection.BeginTransaction();
            }
            var dbCommand = _connection.CreateCommand();
            dbCommand.Transaction = _transaction;
            // Output parameters are left out of binding and out of the procedure call; they only
            // name the column that ReadOutput reads back.
            var inputs = command.Parameters.Where(p => !p.IsOutput).ToList();
            // A procedure named f with two inputs becomes SELECT * FROM f($1, $2); one with no
            // inputs becomes SELECT * FROM f().
            dbCommand.CommandText = command.CommandType == CommandType.StoredProcedure
                ? "SELECT * FROM " + command.CommandText + "(" + string.Join(", ", inputs.Select((p, i) => "$" + (i + 1))) + ")"
                : ToPositional(command.CommandText);
            foreach (var input in inputs)
            {
                var parameter = dbCommand.CreateParameter();
                // Parameters are added unnamed in list order, so the nth input fills $n; a null
                // value is sent as DBNull.
                parameter.Value = input.Value ?? DBNull.Value;
                dbCommand.Parameters.Add(parameter);
            }
            if (Log.IsDebugEnabled) Log.Debug(dbCommand.CommandText);
            return dbCommand;
        }

        /// <summary>Turns each "?" outside quotes into $1, $2, ... in order.</summary>
        private static string ToPositional(string sql)
        {
            // Only single quotes are tracked, and a doubled quote inside a literal flips the flag
            // twice, leaving it unchanged. For example, "a = ? and b = '?' and c = ?" becomes "a =
            // $1 and b = '?' and c = $2".
            var builder = new StringBuilder(sql.Length + 16);
            var inQuote = false;
            var index = 0;
            foreach (var c in sql)
            {
                if (c == '\'') inQuote = !inQuote;
                if (c == '?' && !inQuote)
                {
                    builder.Append('$').Append(++index);
                    continue;
                }
                builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
