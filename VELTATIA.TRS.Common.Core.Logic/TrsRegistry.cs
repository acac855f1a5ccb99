/*
 * Holds a whole settings registry in memory as a DataSet with a key table and a value table. The
 * tables are loaded from two repositories on first use or on Refresh, and Save writes them back.
 * Keys form a tree through ParentId, and values hang on keys through KeyId. TrsRegistryKey objects
 * change these shared rows directly. Rows made in memory get negative ids from NewId, and Save
 * replaces those with stored ids before it links children to them. Looking up a missing root key
 * adds it, so even a read can leave unsaved rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The settings registry of velvovo_registry and velvovo_registryvalue, held in a DataSet of
    /// two tables: VelvovoRegistry (Id, ParentId, Name) and VelvovoRegistryValue (Id, KeyId, Name,
    /// TypeCode, Value). The root keys are the top-level keys of their names; keys and values made
    /// here get negative ids until Save writes them.
    /// </summary>
    public class TrsRegistry : IRegistry
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal const string KeyTable = "VelvovoRegistry";
        internal const string ValueTable = "VelvovoRegistryValue";

        private DataSet _dataSet;
        /// <summary>
        /// Counts down from -1, so in-memory ids stay apart from stored ids, which Save treats as
        /// positive.
        /// </summary>
        private long _nextNewId = -1;

        [Dependency]
        public Func<IDBRegistryRepository> GetDBRegistryRepository { get; set; }

        [Dependency]
        public Func<IDBRegistryValueRepository> GetDBRegistryValueRepository { get; set; }

        public TrsRegistry(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public DataSet DataSet
        {
            get
            {
                // The first read calls the repositories; later reads reuse this set until Refresh
                // or Save replaces it.
                if (_dataSet == null)
                    Refresh();
                return _dataSet;
            }
        }

        public IRegistryKey System => Root("System");
        public IRegistryKey Users => Root("Users");
        public IRegistryKey Domains => Root("Domains");
        public IRegistryKey SsoProfile => Root("SsoProfile");

        /// <summary>
        /// The key of the user the thread runs as, under Users.
        /// </summary>
        public IRegistryKey CurrentUser => Users.CreateSubKey(global::System.Threading.Thread.CurrentPrincipal?.Identity?.Name ?? Environment.UserName);

        /// <summary>
        /// The key of this machine, under the root key Local.
        /// </summary>
        public IRegistryKey LocalUser => Root("Local").CreateSubKey(Environment.MachineName);

        internal DataTable Keys => DataSet.Tables[KeyTable];
        internal DataTable Values => DataSet.Tables[ValueTable];

        internal long NewId()
        {
            return _nextNewId--;
        }

        private IRegistryKey Root(string name)
        {
            // A root is a live row whose ParentId is null or 0, and names match ignoring case.
            DataRow row = Keys.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && TrsRegistryKey.IsRoot(r)
                && string.Equals((string)r["Name"], name, StringComparison.OrdinalIgnoreCase));
            if (row == null)
                row = Keys.Rows.Add(NewId(), 0L, name);
            return new TrsRegistryKey(this, row);
        }

        /// <summary>
        /// Reads the whole registry again; changes not saved are lost.
        /// </summary>
        public void Refresh()
        {
            DataSet ds = new DataSet(Name);
            using (IDBRegistryRepository keys = GetDBRegistryRepository())
                ds.Tables.Add(Normalize(keys.OpenRegistry().Tables[0], KeyTable, "Id", "ParentId", "Name"));
            using (IDBRegistryValueRepository values = GetDBRegistryValueRepository())
                ds.Tables.Add(Normalize(values.OpenRegistryValue().Tables[0], ValueTable, "Id", "KeyId", "Name", "TypeCode", "Value"));
            // Rows.Add leaves every copied row Added. AcceptChanges marks them Unchanged, so Save
            // writes only later edits and does not insert the whole registry again.
            ds.AcceptChanges();
            _dataSet = ds;
        }

        /// <summary>
        /// A detached copy of the table with the columns under the names this class reads.
        /// </summary>
        private static DataTable Normalize(DataTable source, string tableName, params string[] columns)
        {
            DataTable table = new DataTable(tableName);
            foreach (string column in columns)
                table.Columns.Add(column, column == "Name" || column == "Value" ? typeof(string) : typeof(long));
            foreach (DataRow row in source.Rows)
                table.Rows.Add(columns.Select(c => row[source.Columns.Cast<DataColumn>().First(s => string.Equals(s.ColumnName, c, StringComparison.OrdinalIgnoreCase))]).ToArray());
            return table;
        }

        public void Save()
        {
            Save(DataSet);
        }

        /// <summary>
        /// Writes the added, changed and deleted keys and values of the DataSet, new keys first so
        /// their values and subkeys get the stored ids.
        /// </summary>
        public void Save(DataSet dsRegistry)
        {
            _dataSet = dsRegistry;
            DataTable keys = dsRegistry.Tables[KeyTable], values = dsRegistry.Tables[ValueTable];
            using (IDBRegistryRepository keyRepository = GetDBRegistryRepository())
            using (IDBRegistryValueRepository valueRepository = GetDBRegistryValueRepository())
            {
                // Example: a new key -1 with a value whose KeyId is -1 gets id 57 from the
                // repository. The value's KeyId becomes 57 before the value loop inserts it.
                // ToList is needed because the loop changes rows as it runs.
                foreach (DataRow row in keys.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added).ToList())
                {
                    long oldId = (long)row["Id"];
                    long newId = keyRepository.AddNew(new VelvovoRegistry { ParentKey = row.Field<long?>("ParentId") ?? 0, Name = (string)row["Name"] }).Value;
                    row["Id"] = newId;
                    // Stored children change from Unchanged to Modified here, so the next loop
                    // updates them with the new parent id.
                    foreach (DataRow child in keys.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.Field<long?>("ParentId") == oldId))
                        child["ParentId"] = newId;
                    foreach (DataRow value in values.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && (long)r["KeyId"] == oldId))
                        value["KeyId"] = newId;
                }
                foreach (DataRow row in keys.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Modified))
                    keyRepository.Update(new VelvovoRegistry { RegistryKey = (long)row["Id"], ParentKey = row.Field<long?>("ParentId"), Name = (string)row["Name"] });
                foreach (DataRow row in values.Rows.Cast<DataRow>())
                {
                    if (row.RowState == DataRowState.Added)
                        row["Id"] = valueRepository.AddNew(ToValue(row)).Value;
                    else if (row.RowState == DataRowState.Modified)
                        valueRepository.Update(ToValue(row));
                    else if (row.RowState == DataRowState.Deleted && (long)row["Id", DataRowVersion.Original] > 0)
                        valueRepository.Delete((long)row["Id", DataRowVersion.Original]);
                }
                // Keys are deleted last, after their values, because a key's Delete removes its
                // values before its row.
                foreach (DataRow row in keys.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Deleted && (long)r["Id", DataRowVersion.Original] > 0))
                    keyRepository.Delete((long)row["Id", DataRowVersion.Original]);
            }
            // This runs only if every write succeeded. It drops the deleted rows and marks the
            // rest Unchanged.
            dsRegistry.AcceptChanges();
            if (Log.IsDebugEnabled) Log.Debug("Registry " + Name + " saved");
        }

        private static VelvovoRegistryValue ToValue(DataRow row)
        {
            return new VelvovoRegistryValue { RegistryValueKey = (long)row["Id"], RegistryKey = (long)row["KeyId"], Name = (string)row["Name"], TypeCode = (long)row["TypeCode"], Value = row["Value"] as string };
        }

        public object Clone()
        {
            // The clone shares the repository factories but gets its own copy of the rows and row
            // states, so its edits stay separate. Reading DataSet here loads the registry first if
            // it is not loaded yet.
            TrsRegistry clone = new TrsRegistry(Name)
            {
                GetDBRegistryRepository = GetDBRegistryRepository,
                GetDBRegistryValueRepository = GetDBRegistryValueRepository
            };
            clone._dataSet = DataSet.Copy();
            // The counter is copied too, so new ids in the clone stay below the negative ids
            // already in the copied rows.
            clone._nextNewId = _nextNewId;
            return clone;
        }
    }
}
