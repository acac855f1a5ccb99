/*
 * Wraps one key row of a TrsRegistry and works directly on the registry's shared key and value
 * tables. Two key objects for the same row therefore see the same data, and nothing reaches the
 * database until the registry saves. Subkeys are the live rows whose ParentId is this key's Id,
 * and values are the live rows whose KeyId is; deleted rows are skipped everywhere. SetValue
 * stores a value as invariant text plus a TypeCode, and GetValue uses that code to turn the text
 * back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A key of a TrsRegistry: one row of its key table. Values are stored as invariant text with
    /// the TypeCode they are read back as; a path of subkeys is separated by backslashes.
    /// </summary>
    public class TrsRegistryKey : IRegistryKey
    {
        private readonly TrsRegistry _registry;
        private readonly DataRow _row;

        public TrsRegistryKey(TrsRegistry registry, DataRow row)
        {
            _registry = registry;
            _row = row;
        }

        internal static bool IsRoot(DataRow row)
        {
            return (row.Field<long?>("ParentId") ?? 0) == 0;
        }

        private long Id => (long)_row["Id"];

        public string Name
        {
            get => (string)_row["Name"];
            set => _row["Name"] = value;
        }

        public IRegistryKey Parent
        {
            get
            {
                // A null ParentId never equals an Id. A root with ParentId 0 gets null unless some
                // row has Id 0.
                DataRow parent = Live(_registry.Keys).FirstOrDefault(r => (long)r["Id"] == _row.Field<long?>("ParentId"));
                return parent == null ? null : new TrsRegistryKey(_registry, parent);
            }
        }

        private static IEnumerable<DataRow> Live(DataTable table)
        {
            // Reading the current values of a deleted row throws, so every lookup goes through
            // this filter.
            return table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted);
        }

        private IEnumerable<DataRow> SubKeyRows => Live(_registry.Keys).Where(r => r.Field<long?>("ParentId") == Id);

        private IEnumerable<DataRow> ValueRows => Live(_registry.Values).Where(r => (long)r["KeyId"] == Id);

        private static bool Same(string a, string b, bool ignoreCase = true)
        {
            return string.Equals(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private DataRow SubKeyRow(string name, bool ignoreCase = true) => SubKeyRows.FirstOrDefault(r => Same((string)r["Name"], name, ignoreCase));

        private DataRow ValueRow(string name) => ValueRows.FirstOrDefault(r => Same((string)r["Name"], name));

        public int SubKeyCount => SubKeyRows.Count();

        public int ValueCount => ValueRows.Count();

        /// <summary>
        /// Unlike CreateSubKey, matching is case-sensitive unless ignoreCase is set. Example:
        /// "A\\\\B\\" walks A and then B, and an empty path returns this key. The first missing
        /// part returns null, and nothing is created.
        /// </summary>
        public IRegistryKey OpenSubKey(string name, bool ignoreCase = false)
        {
            TrsRegistryKey key = this;
            foreach (string part in name.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DataRow row = key.SubKeyRow(part, ignoreCase);
                if (row == null)
                    return null;
                key = new TrsRegistryKey(_registry, row);
            }
            return key;
        }

        public object GetValue(string name)
        {
            return GetValue(name, null);
        }

        public object GetValue(string name, object defaultValue)
        {
            DataRow row = ValueRow(name);
            if (row == null)
                return defaultValue;
            TypeCode typeCode = (TypeCode)(long)row["TypeCode"];
            string text = row["Value"] as string;
            // Empty and DBNull return null even when a default is given; the default is used only
            // when no value row exists.
            if (typeCode == TypeCode.Empty || typeCode == TypeCode.DBNull)
                return null;
            if (typeCode == TypeCode.Object || typeCode == TypeCode.String || text == null)
                return text;
            // RoundtripKind reads the "o" text that SetValue writes and keeps the DateTime's kind.
            if (typeCode == TypeCode.DateTime)
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // Example: the text "42" with TypeCode Int32 comes back as the int 42. Text that does
            // not parse makes ChangeType throw.
            return Convert.ChangeType(text, typeCode, CultureInfo.InvariantCulture);
        }

        public TypeCode GetValueTypeCode(string name)
        {
            DataRow row = ValueRow(name);
            return row == null ? TypeCode.Empty : (TypeCode)(long)row["TypeCode"];
        }

        public string[] GetValueNames() => ValueRows.Select(r => (string)r["Name"]).ToArray();

        public string[] GetSubKeyNames() => SubKeyRows.Select(r => (string)r["Name"]).ToArray();

        public IRegistryKey[] GetSubKeys() => SubKeyRows.Select(r => (IRegistryKey)new TrsRegistryKey(_registry, r)).ToArray();

        public void Import(IRegistryKey registryKey)
        {
            // Values keep their type codes. Subkeys are found or made by name, ignoring case, and
            // then imported recursively, so the imported data is merged into what is already there
            // rather than replacing it.
            foreach (string name in registryKey.GetValueNames())
                SetValue(name, registryKey.GetValue(name), registryKey.GetValueTypeCode(name));
            foreach (IRegistryKey subKey in registryKey.GetSubKeys())
                CreateSubKey(subKey.Name).Import(subKey);
        }

        public bool HasValueName(string name) => ValueRow(name) != null;

        public IRegistryKey CreateSubKey(string subkey)
        {
            TrsRegistryKey key = this;
            foreach (string part in subkey.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A missing part is added as a row with a negative id under the key reached so
                // far.
                DataRow row = key.SubKeyRow(part) ?? _registry.Keys.Rows.Add(_registry.NewId(), key.Id, part);
                key = new TrsRegistryKey(_registry, row);
            }
            return key;
        }

        public void DeleteSubKey(string subkey)
        {
            // The path is looked up ignoring case, and a missing path does nothing. Without the
            // tree flag, only this key's values and row are deleted; the rows of its subkeys are
            // left in place.
            if (OpenSubKey(subkey, true) is TrsRegistryKey key)
                key.Delete(false);
        }

        public void DeleteSubKeyTree(string subkey)
        {
            if (OpenSubKey(subkey, true) is TrsRegistryKey key)
                key.Delete(true);
        }

        private void Delete(bool tree)
        {
            // The order is children first, then values, then the row. Delete removes an Added row
            // at once, while a stored row stays marked Deleted until Save.
            if (tree)
                foreach (TrsRegistryKey child in GetSubKeys().Cast<TrsRegistryKey>())
                    child.Delete(true);
            DeleteAllValues();
            _row.Delete();
        }

        public void DeleteValue(string name)
        {
            ValueRow(name)?.Delete();
        }

        public void DeleteAllValues()
        {
            // The rows are copied to a list first, because deleting an Added row removes it from
            // the collection being enumerated.
            foreach (DataRow row in ValueRows.ToList())
                row.Delete();
        }

        public void SetValue(string name, object value)
        {
            // Convert.GetTypeCode returns Empty for null, so a null value reads back as null. The
            // value 5 is stored as "5" with Int32.
            SetValue(name, value, Convert.GetTypeCode(value));
        }

        public void SetValue(string name, object value, TypeCode typeCode)
        {
            string text = value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            DataRow row = ValueRow(name);
            if (row == null)
            {
                _registry.Values.Rows.Add(_registry.NewId(), Id, name, (long)typeCode, text);
                return;
            }
            // A cell is written only when it differs, so setting the same value again leaves the
            // row state unchanged and Save sends no update.
            if ((long)row["TypeCode"] != (long)typeCode) row["TypeCode"] = (long)typeCode;
            if (!Equals(row["Value"] as string, text)) row["Value"] = (object)text ?? DBNull.Value;
        }

        public void RenameSubKey(string orgName, string newName)
        {
            DataRow row = SubKeyRow(orgName);
            // The name is found ignoring case, and a missing name does nothing.
            if (row != null) row["Name"] = newName;
        }

        public void RenameValue(string orgName, string newName)
        {
            DataRow row = ValueRow(orgName);
            if (row != null) row["Name"] = newName;
        }

        public void TouchSubKey(string subkey)
        {
            CreateSubKey(subkey);
        }

        public void TouchValue(string name)
        {
            // The added value has TypeCode Empty, so GetValue reads it back as null.
            if (!HasValueName(name))
                SetValue(name, null, TypeCode.Empty);
        }
    }
}
