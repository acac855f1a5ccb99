/*
 * Holds a command's text or procedure name and its parameters in the order they were added.
 * AccessDal binds the inputs in that order and, after a query, calls ReadOutput to fill in the
 * output value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.DataAccess.Interface;

namespace VELTATIA.TRS.Viewer.DataAccess
{
    /// <summary>
    /// A command built by the viewer: text or procedure name and ordered parameters. An output
    /// parameter is read from the column of that name in the first row the command returns.
    /// </summary>
    public class VwrDbCommand : IVwrDbCommand
    {
        internal class Parameter
        {
            public string Name { get; set; }
            public object Value { get; set; }
            public bool IsOutput { get; set; }
        }

        /// <summary>
        /// Starts as the value given to AddOutParameter and is replaced by ReadOutput once the
        /// command has run.
        /// </summary>
        private object _outputValue;

        public VwrDbCommand(string commandText)
        {
            CommandText = commandText;
            CommandType = CommandType.Text;
        }

        public string CommandText { get; }

        public CommandType CommandType { get; set; }

        internal List<Parameter> Parameters { get; } = new List<Parameter>();

        /// <summary>
        /// When true, AccessDal.ExecuteNonQuery runs the command as a query so that the output can
        /// be read.
        /// </summary>
        internal bool HasOutput => Parameters.Any(p => p.IsOutput);

        public void AddParameter(string name, object value)
        {
            Parameters.Add(new Parameter { Name = name, Value = value });
        }

        public void AddOutParameter(string name, object value)
        {
            Parameters.Add(new Parameter { Name = name, Value = value, IsOutput = true });
            _outputValue = value;
        }

        public object GetOuputParamValue()
        {
            return _outputValue;
        }

        internal void ReadOutput(DataTable table)
        {
            var output = Parameters.FirstOrDefault(p => p.IsOutput);
            if (output == null || table.Rows.Count == 0)
            {
                return;
            }
            // Names are matched without regard to case, since PostgreSQL folds unquoted names to
            // lower case; when no column matches, the first column is used.
            var column = table.Columns.Cast<DataColumn>()
                .FirstOrDefault(c => string.Equals(c.ColumnName, output.Name, StringComparison.OrdinalIgnoreCase)) ?? table.Columns[0];
            var value = table.Rows[0][column];
            // DBNull gives null. Any other value takes the type of the value passed to
            // AddOutParameter, so a long 5 read for a placeholder of int 0 becomes int 5; a null
            // placeholder keeps the raw value.
            _outputValue = value == DBNull.Value ? null : output.Value == null ? value : Convert.ChangeType(value, output.Value.GetType());
        }
    }
}
