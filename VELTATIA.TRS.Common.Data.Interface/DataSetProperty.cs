/*
 * Defines a typed DataSet whose two tables are tied by two named relations, so code walks the
 * property tree with KeyRow.GetKeyRows and GetValueRows instead of raw relation lookups. Each
 * nested table builds its own columns and primary key. Each also overrides the row factory, so
 * every row it makes is a KeyRow or ValueRow that the typed accessors can cast to. The typed row
 * properties read and write through the column properties of their own table. The data set
 * constructor creates both tables before the relations, and Clone relies on that same constructor
 * to rebuild the schema.
 */
using System;
using System.Data;

namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary>
    /// Typed data set of a property tree: Key rows form the tree (ParentId points at the parent
    /// key, the root has none), Value rows hold the named values of a key (KeyId). Values are kept
    /// as invariant strings with the TypeCode they convert back to. New rows get negative ids
    /// until the database assigns real ones.
    /// </summary>
    [Serializable]
    public class DataSetProperty : DataSet
    {
        /// <summary>
        /// Assigned as the data set's Namespace, so XML written from or read into this set is
        /// qualified by it.
        /// </summary>
        public const string XmlNamespace = "http://www.vendor.example/DataSetProperty.xsd";
        /// <summary>
        /// These names are shared by InitRelations and the KeyRow child lookups; renaming one place
        /// and not the other makes GetChildRows fail to find the relation.
        /// </summary>
        private const string KeyKeyRelation = "Key_Key";
        private const string KeyValueRelation = "Key_Value";

        /// <summary>
        /// Tables must be added before InitRelations runs, because it reaches the columns through
        /// the Key and Value properties, which cast Tables["Key"] and Tables["Value"] and would get
        /// null otherwise.
        /// </summary>
        public DataSetProperty()
        {
            DataSetName = "DataSetProperty";
            Namespace = XmlNamespace;
            Tables.Add(new KeyDataTable());
            Tables.Add(new ValueDataTable());
            InitRelations();
        }

        public KeyDataTable Key
        {
            get { return (KeyDataTable)Tables["Key"]; }
        }

        public ValueDataTable Value
        {
            get { return (ValueDataTable)Tables["Value"]; }
        }

        /// <summary>
        /// Copies structure only: the constructor rebuilds both tables and relations,
        /// EnforceConstraints is the one setting carried over, and no rows are copied.
        /// </summary>
        public override DataSet Clone()
        {
            var clone = new DataSetProperty();
            clone.EnforceConstraints = EnforceConstraints;
            return clone;
        }

        private void InitRelations()
        {
            // Keys without constraints: they are loaded from the database and from XML in any order.
            // Values with one (keys are loaded first), so the id the database gives a new key is
            // carried to its values.
            Relations.Add(new DataRelation(KeyKeyRelation, Key.IdColumn, Key.ParentIdColumn, false));
            // The constraint keeps the default cascade rules, so deleting a key row also deletes
            // its value rows, and with EnforceConstraints on, adding a value whose KeyId matches
            // no key row throws.
            Relations.Add(new DataRelation(KeyValueRelation, Key.IdColumn, Value.KeyIdColumn, true));
        }

        [Serializable]
        public class KeyDataTable : DataTable
        {
            public KeyDataTable() : base("Key")
            {
                // Seed and step of -1 number new rows -1, -2, -3 and so on, and NewRow already
                // takes the next number, so a row created but never added still uses one up.
                var idColumn = new DataColumn("Id", typeof(long)) { AutoIncrement = true, AutoIncrementSeed = -1, AutoIncrementStep = -1, AllowDBNull = false };
                Columns.Add(idColumn);
                var nameColumn = new DataColumn("Name", typeof(string));
                Columns.Add(nameColumn);
                var parentIdColumn = new DataColumn("ParentId", typeof(long));
                Columns.Add(parentIdColumn);
                // The primary key is what lets FindById use Rows.Find; without one Find throws.
                PrimaryKey = new[] { idColumn };
            }

            public DataColumn IdColumn
            {
                get { return Columns["Id"]; }
            }
            public DataColumn NameColumn
            {
                get { return Columns["Name"]; }
            }
            public DataColumn ParentIdColumn
            {
                get { return Columns["ParentId"]; }
            }

            /// <summary>
            /// Rows.Count includes rows marked deleted until AcceptChanges, and the indexer below
            /// can return them too.
            /// </summary>
            public int Count
            {
                get { return Rows.Count; }
            }

            public KeyRow this[int index]
            {
                get { return (KeyRow)Rows[index]; }
            }

            public KeyRow NewKeyRow()
            {
                return (KeyRow)NewRow();
            }

            public void AddKeyRow(KeyRow row)
            {
                Rows.Add(row);
            }

            /// <summary> Adds a key named <paramref name="name"/> under <paramref name="parent"/> (null: a root). </summary>
            public KeyRow AddKeyRow(KeyRow parent, string name)
            {
                var row = NewKeyRow();
                row.Name = name;
                if (parent != null) row.ParentId = parent.Id;
                Rows.Add(row);
                return row;
            }

            /// <summary>
            /// Returns null when no row has this id, so callers must check before using the row.
            /// </summary>
            public KeyRow FindById(long id)
            {
                return (KeyRow)Rows.Find(id);
            }

            protected override DataTable CreateInstance()
            {
                return new KeyDataTable();
            }

            /// <summary>
            /// This override is why NewRow and NewKeyRow can cast to KeyRow; without it the cast
            /// throws InvalidCastException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new KeyRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(KeyRow);
            }
        }

        [Serializable]
        public class ValueDataTable : DataTable
        {
            public ValueDataTable() : base("Value")
            {
                // Values number their own new rows from -1 down, independent of Key, so a key and
                // a value may both have Id -1.
                var idColumn = new DataColumn("Id", typeof(long)) { AutoIncrement = true, AutoIncrementSeed = -1, AutoIncrementStep = -1, AllowDBNull = false };
                Columns.Add(idColumn);
                var keyIdColumn = new DataColumn("KeyId", typeof(long));
                Columns.Add(keyIdColumn);
                var nameColumn = new DataColumn("Name", typeof(string));
                Columns.Add(nameColumn);
                var typeCodeColumn = new DataColumn("TypeCode", typeof(int));
                Columns.Add(typeCodeColumn);
                var valueColumn = new DataColumn("Value", typeof(string));
                Columns.Add(valueColumn);
                PrimaryKey = new[] { idColumn };
            }

            public DataColumn IdColumn
            {
                get { return Columns["Id"]; }
            }
            public DataColumn KeyIdColumn
            {
                get { return Columns["KeyId"]; }
            }
            public DataColumn NameColumn
            {
                get { return Columns["Name"]; }
            }
            public DataColumn TypeCodeColumn
            {
                get { return Columns["TypeCode"]; }
            }
            public DataColumn ValueColumn
            {
                get { return Columns["Value"]; }
            }

            public ValueRow this[int index]
            {
                get { return (ValueRow)Rows[index]; }
            }

            /// <summary> Adds a value of <paramref name="key"/>; a null text is stored as DBNull. </summary>
            public ValueRow AddValueRow(KeyRow key, string name, int typeCode, string value)
            {
                var row = (ValueRow)NewRow();
                row.KeyId = key.Id;
                row.Name = name;
                row.TypeCode = typeCode;
                row.Value = value;
                Rows.Add(row);
                return row;
            }

            protected override DataTable CreateInstance()
            {
                return new ValueDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ValueRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ValueRow);
            }
        }

        public class KeyRow : DataRow
        {
            protected internal KeyRow(DataRowBuilder builder) : base(builder)
            {
            }

            private KeyDataTable KeyTable
            {
                get { return (KeyDataTable)Table; }
            }

            public long Id
            {
                get { return (long)this[KeyTable.IdColumn]; }
                set { this[KeyTable.IdColumn] = value; }
            }

            public string Name
            {
                get { return IsNull(KeyTable.NameColumn) ? null : (string)this[KeyTable.NameColumn]; }
                // Null is stored as DBNull, which the getter maps back to null, so Name
                // round-trips either way.
                set { this[KeyTable.NameColumn] = (object)value ?? DBNull.Value; }
            }

            public long ParentId
            {
                // On a root the column holds DBNull and this cast throws InvalidCastException;
                // check IsParentIdNull first.
                get { return (long)this[KeyTable.ParentIdColumn]; }
                set { this[KeyTable.ParentIdColumn] = value; }
            }

            public bool IsParentIdNull()
            {
                return IsNull(KeyTable.ParentIdColumn);
            }

            /// <summary> The sub keys of this key. </summary>
            public KeyRow[] GetKeyRows()
            {
                // Follows Key_Key from this row's Id to the rows whose ParentId equals it; returns
                // an empty array for a key with no sub keys.
                return Array.ConvertAll(GetChildRows(KeyKeyRelation), r => (KeyRow)r);
            }

            /// <summary> The values of this key. </summary>
            public ValueRow[] GetValueRows()
            {
                // Follows Key_Value to the rows whose KeyId equals this Id; empty when the key has
                // no values.
                return Array.ConvertAll(GetChildRows(KeyValueRelation), r => (ValueRow)r);
            }
        }

        public class ValueRow : DataRow
        {
            protected internal ValueRow(DataRowBuilder builder) : base(builder)
            {
            }

            private ValueDataTable ValueTable
            {
                get { return (ValueDataTable)Table; }
            }

            public long Id
            {
                get { return (long)this[ValueTable.IdColumn]; }
                set { this[ValueTable.IdColumn] = value; }
            }

            public long KeyId
            {
                get { return (long)this[ValueTable.KeyIdColumn]; }
                set { this[ValueTable.KeyIdColumn] = value; }
            }

            public string Name
            {
                get { return IsNull(ValueTable.NameColumn) ? null : (string)this[ValueTable.NameColumn]; }
                set { this[ValueTable.NameColumn] = (object)value ?? DBNull.Value; }
            }

            public int TypeCode
            {
                // Throws InvalidCastException if TypeCode was never set, since the column then
                // holds DBNull.
                get { return (int)this[ValueTable.TypeCodeColumn]; }
                set { this[ValueTable.TypeCodeColumn] = value; }
            }

            public string Value
            {
                // Unlike Name, DBNull is not mapped to null here: the cast throws
                // InvalidCastException, so check IsValueNull first.
                get { return (string)this[ValueTable.ValueColumn]; }
                set { this[ValueTable.ValueColumn] = (object)value ?? DBNull.Value; }
            }

            public bool IsValueNull()
            {
                return IsNull(ValueTable.ValueColumn);
            }
        }
    }
}
