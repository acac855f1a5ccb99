/*
 * Every Execute call first runs Prepare, which rebuilds the native command's text and parameters
 * from CommandText and the shared collection, so changes made between calls take effect. Commands
 * for providers other than Npgsql pass through unchanged. On Npgsql, ExecuteNonQuery and
 * ExecuteScalar read the result row themselves, and values go through PgTypeMap both on the way in
 * and on the way out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Npgsql;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// The command handed to DB access delegates. On PostgreSQL a stored procedure is called as a
    /// function, "SELECT * FROM name(inputs)", its output parameters are filled from the first row,
    /// and the OLE DB "?" markers of text commands become numbered parameters.
    /// </summary>
    public class TrsDbCommand : ITrsDbCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DbCommand _command;
        private readonly CommandType _commandType;
        private readonly TrsDbParameterCollection _parameters;

        public TrsDbCommand(DbCommand command, CommandType commandType, string commandText)
        {
            _command = command;
            _commandType = commandType;
            // The collection gets the native command so that the parameters it creates match the
            // provider that will run them.
            _parameters = new TrsDbParameterCollection(command);
            CommandText = commandText;
        }

        public string CommandText { get; set; }

        public ITrsDbParameterCollection Parameters
        {
            get { return _parameters; }
        }

        private bool IsPostgreSql
        {
            get { return _command is NpgsqlCommand; }
        }

        private IEnumerable<DbParameter> Outputs
        {
            // InputOutput parameters are not in this set, so on PostgreSQL they are sent but never
            // filled back.
            get { return _parameters.Items.Where(p => p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.ReturnValue); }
        }

        public int ExecuteNonQuery()
        {
            Prepare();
            if (!IsPostgreSql || _commandType != CommandType.StoredProcedure)
                return _command.ExecuteNonQuery();

            using (DbDataReader reader = _command.ExecuteReader())
            {
                // A function that returns no row reports 0 and leaves the outputs unset.
                if (!reader.Read())
                    return 0;
                if (Outputs.Any())
                {
                    FillOutputs(reader);
                    return 1;
                }

                // A function that changes rows returns how many it changed.
                object first = reader.FieldCount == 1 ? reader.GetValue(0) : null;
                // Example: a single int, long or short column holding 5 gives 5, while a text
                // column or two columns give -1. A long beyond the int range makes Convert.ToInt32
                // throw OverflowException.
                return first is int || first is long || first is short ? Convert.ToInt32(first) : -1;
            }
        }

        public IDataReader ExecuteReader()
        {
            Prepare();
            return _command.ExecuteReader();
        }

        public object ExecuteScalar()
        {
            Prepare();
            if (!IsPostgreSql || _commandType != CommandType.StoredProcedure)
                return _command.ExecuteScalar();

            using (DbDataReader reader = _command.ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                FillOutputs(reader);
                return reader.GetValue(0);
            }
        }

        /// <summary>
        /// Sets the native command's text and parameters from what the delegate gave.
        /// </summary>
        private void Prepare()
        {
            // Cleared each time so that repeated Execute calls do not add the same parameters
            // twice.
            _command.Parameters.Clear();
            if (!IsPostgreSql)
            {
                _command.CommandType = _commandType;
                _command.CommandText = CommandText;
                _command.Parameters.AddRange(_parameters.Items.ToArray());
                return;
            }

            // Output parameters are not sent to PostgreSQL; their values come back as result
            // columns, which FillOutputs reads.
            List<DbParameter> inputs = _parameters.Items.Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput).ToList();
            _command.CommandType = CommandType.Text;
            if (_commandType == CommandType.StoredProcedure)
            {
                // Inputs are renamed by position, so the caller's names are lost. Example:
                // procedure get_x with two inputs becomes SELECT * FROM get_x(@p1, @p2), and with
                // no inputs it becomes get_x().
                for (int i = 0; i < inputs.Count; i++)
                    inputs[i].ParameterName = "p" + (i + 1);
                _command.CommandText = string.Format("SELECT * FROM {0}({1})", CommandText, string.Join(", ", inputs.Select(p => "@" + p.ParameterName)));
            }
            else
            {
                _command.CommandText = ReplaceMarkers(CommandText, inputs);
            }

            foreach (DbParameter parameter in inputs)
            {
                NpgsqlParameter npgsqlParameter = parameter as NpgsqlParameter;
                // Non-null values are converted to match the parameter's NpgsqlDbType, and a null
                // becomes DBNull.Value so that it is sent as SQL NULL.
                if (npgsqlParameter != null && npgsqlParameter.Value != DBNull.Value && npgsqlParameter.Value != null)
                    npgsqlParameter.Value = PgTypeMap.ToNpgsqlValue(npgsqlParameter.NpgsqlDbType, npgsqlParameter.Value);
                else if (parameter.Value == null)
                    parameter.Value = DBNull.Value;
            }

            _command.Parameters.AddRange(inputs.ToArray());
            if (Log.IsDebugEnabled) Log.Debug(_command.CommandText);
        }

        /// <summary>
        /// Replaces each OLE DB "?" marker outside quotes with @p1, @p2, ... and names the
        /// parameters in order to match. Text without markers is left as it is.
        /// </summary>
        public static string ReplaceMarkers(string sql, IList<DbParameter> parameters)
        {
            // inQuote flips on every single quote, so an escaped '' flips it twice and leaves it
            // unchanged. Double quotes are not tracked.
            StringBuilder text = new StringBuilder();
            bool inQuote = false;
            int marker = 0;
            foreach (char c in sql)
            {
                if (c == '\'')
                    inQuote = !inQuote;
                // Markers beyond the parameter count stay as ?, and extra parameters keep their
                // names. Example: "a = ? AND b = 'x?'" with two parameters gives "a = @p1 AND b =
                // 'x?'" and renames only the first parameter.
                if (c == '?' && !inQuote && marker < parameters.Count)
                {
                    marker++;
                    // The rename changes the caller's parameter objects in place, and these are
                    // the same objects Prepare then adds to the native command.
                    parameters[marker - 1].ParameterName = "p" + marker;
                    text.Append("@p").Append(marker);
                }
                else
                {
                    text.Append(c);
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Output parameters take the column of the same name, or else the next column in order.
        /// </summary>
        private void FillOutputs(DbDataReader reader)
        {
            // ordinal advances for every output, whether or not it was matched by name, so the
            // fallback column is the output's position among the outputs.
            int ordinal = 0;
            foreach (DbParameter parameter in Outputs)
            {
                int column = -1;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // There is no break, so if several columns share the name, the last one wins.
                    if (string.Equals(reader.GetName(i), parameter.ParameterName, StringComparison.OrdinalIgnoreCase))
                        column = i;
                }

                if (column < 0)
                    column = ordinal;
                ordinal++;
                // A position past the last column leaves the parameter's value unchanged. Example:
                // outputs total and flag with columns (flag, total) match by name to columns 1 and
                // 0; with unrelated column names, total takes column 0 and flag takes column 1.
                if (column >= reader.FieldCount)
                    continue;

                object value = reader.GetValue(column);
                NpgsqlParameter npgsqlParameter = parameter as NpgsqlParameter;
                parameter.Value = npgsqlParameter != null ? PgTypeMap.ToNpgsqlValue(npgsqlParameter.NpgsqlDbType, value) : value;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
