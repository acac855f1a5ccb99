/*
 * Adds a column to a DataTable only if it is missing, and writes a cell only if its column exists.
 * Writing either replaces the value or appends it followed by a newline, so appending "A" to "X"
 * gives "X" + "A\n".
 */
using System;
using System.Data;
using VELTATIA.TRS.ISM.Main.Interface;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
	public class IsmUtility
	{
		public void AddTableColumn(DataTable table, string columnName)
		{
            if (table.Columns.Contains(columnName)) return;
            else table.Columns.Add(columnName);
		}

        public void AddValue(DataRow row, string column, string val, bool append)
		{
            if (!row.Table.Columns.Contains(column)) return; 
            // A null or DBNull cell becomes an empty prefix here, so the first append yields just
            // val plus "\n".
            if (append)
                row[column] = row[column]?.ToString() + val + "\n";
            else row[column] = val;
		}
	}
}
