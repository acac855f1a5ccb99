/*
 * Stores a registry-like tree of keys and named values in a typed DataSet, where each key is a
 * KeyRow and its values are the ValueRows linked to it. Each value is kept as an invariant-culture
 * string together with its TypeCode, and is converted back to that type when read. Sub-keys are
 * found by paths split on directory separator characters. OpenSubKey walks the ParentId/Name links
 * and returns null at the first missing segment, while CreateSubKey opens one segment at a time
 * and adds a KeyRow for each one that is missing. All changes are made to the rows in memory.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;

namespace VELTATIA.TRS.Job.Logic
{
    public class JobProperty : IProperty, ICloneable
    {
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The key row this instance wraps; every value and sub-key operation is scoped to this
        /// row's child rows.
        /// </summary>
        readonly DataSetProperty.KeyRow _row = null;

        public JobProperty(DataSetProperty.KeyRow row)
        {
            // A null row is logged before the exception is thrown, so the failure appears in the
            // log even if the caller swallows it.
            if (row == null)
            {
                var ex = new ArgumentNullException("row");
                Log.Error("Initialize Property throw exception", ex);
                throw ex;
            }
            _row = row;
        }

        public object GetValue(String name)
        {
            return GetValue(name, null);
        }

        /// <summary>
        /// Returns the first row whose name matches under StringHelper.Equals and whose value is
        /// not null. A matching row with a null value is skipped and the search goes on, so if
        /// nothing else matches, defaultValue is returned.
        /// </summary>
        public object GetValue(String name, Object defaultValue)
        {
            foreach (DataSetProperty.ValueRow vrow in _row.GetValueRows())
            {
                if (StringHelper.Equals(vrow.Name, name, false, false, false))
                {
                    // For example, TypeCode Int32 with Value "42" yields the boxed int 42; text
                    // that can't be parsed as the stored type makes Convert.ChangeType throw.
                    if (!vrow.IsValueNull()) return Convert.ChangeType(vrow.Value, (TypeCode)vrow.TypeCode, CultureInfo.InvariantCulture);
                }
            }
            return defaultValue;
        }

        public void SetValue(String name, Object value)
        {
            // Null is recorded as TypeCode.Object; otherwise the runtime type picks the code, so a
            // DateTime is stored as TypeCode.DateTime with its invariant-culture text.
            TypeCode typecode = value == null ? TypeCode.Object : Type.GetTypeCode(value.GetType());
            SetValue(name, value, typecode);
        }

        void IProperty.SetValue(String name, Object value, TypeCode typeCode)
        { SetValue(name, value, typeCode); }

        /// <summary>
        /// The TypeCode is stored as an int, and the value as an invariant string or null.
        /// </summary>
        private void SetValue(String name, Object value, TypeCode typeCode)
        {
            int typecode = Convert.ToInt32(typeCode);
            String valuestring = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            foreach (DataSetProperty.ValueRow valuerow in _row.GetValueRows())
            {
                if (StringHelper.Equals(valuerow.Name, name, false, false, false))
                {
                    // When both the type code and the text are unchanged, the method returns
                    // without assigning, so the row's state is left as it was.
                    if (valuerow.TypeCode == typecode)
                    {
                        if (valuerow.IsValueNull())
                        {
                            if (valuestring == null) return;
                        }
                        else
                        {
                            if (valuerow.Value == valuestring) return;
                        }
                    }
                    // Only the first row with a matching name is updated; both the text and the
                    // type code are overwritten.
                    valuerow.Value = valuestring;
                    valuerow.TypeCode = typecode;
                    return;
                }
            }
            // No value of this name exists yet, so a new ValueRow is added under this key in the
            // Value table of the same DataSet.
            DataSetProperty.ValueDataTable table = ((DataSetProperty)_row.Table.DataSet).Value;
            table.AddValueRow(_row, name, typecode, valuestring);
        }


        /// <summary>
        /// For example, with "a/b" where a exists and b does not, a is opened, a KeyRow b is added
        /// under it, and a property for b is returned. Empty segments are skipped, so "a//b" acts
        /// like "a/b".
        /// </summary>
        public IProperty CreateSubKey(String subkey)
        {
            // Sepearte Key string into folder
            Char[] separator = new Char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            if (subkey.IsNullOrEmpty(true))
            {
                // Return Current
                return this;
            }
            else
            {
                // If not exists, opensubkey will return null;
                String[] folders = subkey.Split(separator);
                DataSetProperty.KeyDataTable keytable = _row.Table as DataSetProperty.KeyDataTable;
                DataSetProperty.KeyRow preRow = _row;
                IProperty preKey = this;
                IProperty curKey = null;
                foreach (String folder in folders)
                {
                    if (folder.IsNullOrEmpty(true))
                    {
                        continue;
                    }
                    else
                    {
                        // preKey is always a JobProperty here, so the cast on the found key below
                        // holds.
                        curKey = preKey.OpenSubKey(folder);
                        if (curKey == null)
                        {
                            preRow = keytable.AddKeyRow(preRow, folder);
                            preKey = new JobProperty(preRow);
                        }
                        else
                        {
                            preRow = ((JobProperty)curKey)._row;
                            preKey = curKey;
                        }
                    }
                }
                return preKey;
            }
        }

        public String[] GetSubKeyNames()
        {
            throw new NotImplementedException();
        }

        public IProperty OpenSubKey(String name)
        {
            // Sepearte Key string into folder
            Char[] separator = new Char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            if (name.IsNullOrEmpty(true))
                return this;
            else
            {
                // If not exists, opensubkey will return null;
                String[] folders = name.Split(separator);
                DataTable keytable = _row.Table;
                DataSetProperty.KeyRow preRow = _row;
                foreach (String folder in folders)
                {
                    if (folder.IsNullOrEmpty(true))
                    {
                        continue;
                    }
                    else
                    {
                        // Single quotes are doubled for the DataTable filter syntax, so a folder
                        // named O'Brien is matched as 'O''Brien'.
                        String filter = String.Format(CultureInfo.InvariantCulture,
                             "ParentId = {0} AND Name = '{1}'", preRow.Id, folder.Replace("'", "''"));
                        DataRow[] rows = keytable.Select(filter);
                        if (rows.Length == 0)
                            return null;
                        // If several children share a name, the first row returned by Select is
                        // used.
                        preRow = (DataSetProperty.KeyRow)rows[0];
                    }
                }
                // A path made only of separators resolves to this row, so the current instance is
                // returned instead of a new wrapper.
                return (_row == preRow) ? this : new JobProperty(preRow);
            }
        }

        /// <summary>
        /// Only the first matching value row is deleted; if no name matches, nothing changes.
        /// </summary>
        public void DeleteValue(String name)
        {
            foreach (DataSetProperty.ValueRow valuerow in _row.GetValueRows())
            {
                if (StringHelper.Equals(valuerow.Name, name, false, false, false))
                {
                    valuerow.Delete();
                    break;
                }
            }
        }

        /// <summary>
        /// Null values appear as null entries, and the rest are converted the same way as in
        /// GetValue. Both this method and GetValueNames iterate GetValueRows.
        /// </summary>
        public Object[] GetValues()
        {
            ArrayList values = new ArrayList();
            foreach (DataSetProperty.ValueRow row in _row.GetValueRows())
                values.Add(row.IsValueNull() ? null : Convert.ChangeType(row.Value, (TypeCode)row.TypeCode, CultureInfo.InvariantCulture));
            return values.ToArray();
        }

        public String[] GetValueNames()
        {
            ArrayList names = new ArrayList();
            foreach (DataSetProperty.ValueRow row in _row.GetValueRows())
                names.Add(row.Name);
            // Passing typeof(String) makes ToArray return a typed String[] rather than object[].
            return (String[])names.ToArray(typeof(String));
        }

        public void Save()
        {
            throw new NotImplementedException();
        }

        public Boolean HasValueName(String name)
        {
            throw new NotImplementedException();
        }


        public Int64 ID
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public IProperty Open(String instance, SqlInt64 propertyKey)
        {
            throw new NotImplementedException();
        }

        public Object Clone()
        {
            throw new NotSupportedException();
        }
    }
}
