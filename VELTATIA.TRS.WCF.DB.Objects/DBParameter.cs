/*
 * Holds one database parameter's name, OLE DB type, size, source column and value as settable
 * properties, filled one by one or all at once through the five-argument constructor.
 */
using System;
using System.Data.OleDb;

namespace VELTATIA.TRS.WCF.DB.Objects
{
    public class DBParameter
    {
        public string Name { get; set; }
        public OleDbType Type { get; set; }
        public int Size { get; set; }
        public string SourceColumn { get; set; }
        public object Value { get; set; }

        public DBParameter()
        {}

        public DBParameter(string name, OleDbType type, int size, string sourceColumn, object value)
        {
            Name = name;
            Type = type;
            Size = size;
            SourceColumn = sourceColumn;
            Value = value;
        }
    }
}
