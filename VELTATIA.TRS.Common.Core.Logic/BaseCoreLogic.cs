using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;

using Unity;
using Unity;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Represents the property for external businesslogic.
    /// </summary>
    public class Property : IdObject, IProperty, ICloneable
    {
        #region Fields

        private IProperty _parent = null;
        #region _name
        /// <summary>
        /// Field mapping Name property
        /// </summary>
        private string _name = null;
        #endregion
        #region _children
        /// <summary>
        /// Field mapping Children property
        /// </summary>
        private Hashtable _children = new Hashtable();
        #endregion
        #region _dbPropertyRepository
        /// <summary>
        /// Field mapping DBPropertyRepository property
        /// </summary>
        private IDBPropertyRepository _dbPropertyRepository;
        #endregion
        #region _dbPropertyValueRepository
        /// <summary>
        /// Field mapping DBPropertyValueRepository property
        /// </summary>
        private IDBPropertyValueRepository _dbPropertyValueRepository;
        #endregion
        #region _createVelvovoProperty
        /// <summary>
        /// Field mapping CreateProperty property
        /// </summary>
        [Dependency]
        public Func<Property> CreateProperty { get; set; }
        #endregion
        #region _row
        /// <summary>
        /// Field mapping Row property
        /// </summary>
        private WeakReference _row = null;
        #endregion
        /// <summary>
        /// Set only on a root key; child keys reach the dataset through their parents.
        /// </summary>
        private DataSetProperty _dsProperty = null;
        private string _instance = null;

        #endregion


        #region GetDBPropertyRepository

        /// <summary>
        /// Gets or sets the get D b property repository.
        /// </summary>
        /// <value>
        /// The get D b property repository.
        /// </value>
        [Dependency]
        public Func<IDBPropertyRepository> GetDBPropertyRepository { get; set; }

        #endregion


        #region DBPropertyRepository

        /// <summary>
        /// Gets the d b property repository.
        /// </summary>
        /// <value>
        /// The d b property repository.
        /// </value>
        protected IDBPropertyRepository DBPropertyRepository
        {
            get
            {
                // The factory is called at most once. The repository stays null when no factory
                // was injected.
                if (null == _dbPropertyRepository && null != GetDBPropertyRepository)
                {
                    _dbPropertyRepository = GetDBPropertyRepository();
                }

                return _dbPropertyRepository;
            }
        }

        #endregion


        #region GetDBPropertyValueRepository

        /// <summary>
        /// Gets or sets the get D b property value repository.
        /// </summary>
        /// <value>
        /// The get D b property value repository.
        /// </value>
        [Dependency]
        public Func<IDBPropertyValueRepository> GetDBPropertyValueRepository { get; set; }

        #endregion


        #region DBPropertyValueRepository

        /// <summary>
        /// Gets the d b property value repository.
        /// </summary>
        /// <value>
        /// The d b property value repository.
        /// </value>
        protected IDBPropertyValueRepository DBPropertyValueRepository
        {
            get
            {
                // The factory is called at most once. The repository stays null when no factory
                // was injected.
                if (null == _dbPropertyValueRepository && null != GetDBPropertyValueRepository)
                {
                    _dbPropertyValueRepository = GetDBPropertyValueRepository();
                }

                return _dbPropertyValueRepository;
            }
        }

        #endregion


        #region Constructor

        /// <summary>
        ///  Initializes a new instance of the <see cref="Property" /> class.
        /// </summary>
        [InjectionConstructor]
        public Property() { }


        /// <summary>
        /// The row is held weakly; Row finds it again by name if it is collected.
        /// </summary>
        public Property(DataSetProperty.KeyRow row)
        {
            _name = row.Name;
            _row = new WeakReference(row);
        }


        public Property(string instance, DataSetProperty dsProperty, DataSetProperty.KeyRow row)
            : this(row)
        {
            _instance = instance;
            _dsProperty = dsProperty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Property" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="row">The property row.</param>
        public Property(IProperty parent, DataSetProperty.KeyRow row)
            : this(row)
        {
            _parent = parent;
        }


        /// <summary>
        /// Called on an instance from CreateProperty, because the container builds Property through
        /// the parameterless constructor and the data is set afterwards.
        /// </summary>
        private void InitializeData(string instance, DataSetProperty dsProperty, DataSetProperty.KeyRow row)
        {
            _instance = instance;
            _dsProperty = dsProperty;
            _name = row.Name;
            _row = new WeakReference(row);
        }

        private void InitializeData(IProperty parent, DataSetProperty.KeyRow row)
        {
            _name = row.Name;
            _row = new WeakReference(row);

            _parent = parent;
        }

        #endregion


        #region EscapeFilterValue
        /// <summary>
        /// DataTable.Select filters quote strings with single quotes, so each one inside a name is
        /// doubled. For example, a'b becomes a''b.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return (null == value) ? null : value.Replace("'", "''");
        }
        #endregion


        #region Create
        /// <summary>
        /// Builds an unsaved tree holding one parentless Root row and no values.
        /// </summary>
        public virtual IProperty Create(string instance)
        {
            // Create new dataset.
            var dsProperty = new DataSetProperty();

            // Create new Key and Value row for root.
            var keyRow = dsProperty.Key.NewKeyRow();
            keyRow.Name = "Root";
            dsProperty.Key.AddKeyRow(keyRow);

            // Create unopened Property object with the new dataset.
            var property = CreateProperty();

            // Initialize the data.
            property.InitializeData(instance, dsProperty, keyRow);

            // Return the Property object.
            return property;
        }
        #endregion


        #region Open.Instance
        public virtual IProperty Open(string instance, System.Data.SqlTypes.SqlInt64 propertyKey)
        {
            // A null key opens nothing and returns null.
            if (propertyKey.IsNull) return null;

            // Create new dataset.
            DataSetProperty dsProperty = new DataSetProperty();

            // Read Key and Value
            var keyDataSet = DBPropertyRepository.OpenProperty(Convert.ToInt32(propertyKey.Value));
            // The key must fit in an Int32; larger values make Convert.ToInt32 throw
            // OverflowException.
            var valueDataSet = DBPropertyValueRepository.OpenPropertyValue(Convert.ToInt32(propertyKey.Value));

            // Load the tables into the new dataset.
            dsProperty.Key.Load(dsProperty.CreateDataReader(keyDataSet.Tables[0]));
            dsProperty.Value.Load(dsProperty.CreateDataReader(valueDataSet.Tables[0]));

            // Find the Root row.
            var keyRow = dsProperty.Key.FindById(propertyKey.Value);
            // Returns null when the loaded rows do not include the requested id.
            if (null == keyRow) return null;

            // Create unopened Property object with the new dataset.
            var property = CreateProperty();

            // Initialize the data.
            property.InitializeData(instance, dsProperty, keyRow);

            // Return the Property object.
            return property;
        }
        #endregion


        #region OpenSubKey
        /// <summary>
        /// Path segments may use either separator, and empty segments are skipped, so "a//b/"
        /// resolves like "a/b". Only the first segment is resolved here; the rest is handed to that
        /// child.
        /// </summary>
        public virtual IProperty OpenSubKey(string name)
        {
            char[] separators = new char[] { '\\', Path.AltDirectorySeparatorChar };

            // Open this key if <i>name</i> is null or empty.
            if (StringHelper.IsNullOrEmpty(name, true)) return this;

            // ==== Loop through the sub keys ====

            IProperty subkey = null;
            string[] builder = name.Split(separators);
            System.Collections.ArrayList arrKeyName = new System.Collections.ArrayList();
            foreach (string s in builder)
            {
                // Ignore if the name is either empty or null.
                if (StringHelper.IsNullOrEmpty(s, true)) continue;

                if (null == subkey) // Scan the name until a key is found.
                {
                    // Retrieve the IProperty object from cache.
                    var awr = _children[s] as WeakReference;
                    // Children are cached weakly by segment name, so an entry can be collected and
                    // is then rebuilt from the table.
                    subkey = (null == awr) ? null : (IProperty)awr.Target;

                    if (null == subkey)
                        {
                        // IProperty object is not found in cache, create a new one and cache it.
                            string strKeyFilter = string.Format("ParentId = {0} AND Name = '{1}'", Row.Id, EscapeFilterValue(s));
                            var subRows = DataSet.Key.Select(strKeyFilter);
                            // Any missing segment makes the whole lookup return null, not a
                            // partial match.
                            if (0 == subRows.Length) return null;

                            var subrow = (DataSetProperty.KeyRow)subRows[0];

                            subkey = CreateProperty();
                            (subkey as Property).InitializeData(this, subrow);

                            _children[s] = new WeakReference(subkey);
                        }
                }
                else // Append to the path if any subsequent key is Found.
                {
                    arrKeyName.Add(s);
                }
            }

            // If sub key isn't found, return this key.
            if (null == subkey) return this;

            // If there are no sub key in the rest path, return sub key.
            if (0 == arrKeyName.Count) return subkey;

            // The remaining segments are rejoined with the primary separator and resolved by the
            // child, one level per call.
            return subkey.OpenSubKey(string.Join(Path.DirectorySeparatorChar.ToString(), (string[])arrKeyName.ToArray(typeof(string))));
        }
        #endregion


        #region GetValue
        public virtual object GetValue(string name)
        {
            return GetValue(name, null);
        }
        #endregion


        #region GetValue.Default
        /// <summary>
        /// Values are stored as invariant-culture strings and converted back through their
        /// TypeCode. For example, 1.5 saved as Double (TypeCode 14) returns a double 1.5 whatever
        /// the current culture. A matching row holding null is skipped, so the default is returned.
        /// </summary>
        public virtual object GetValue(string name, object defaultValue)
        {
            var valueRows = Row.GetValueRows();
            foreach (var valueRow in valueRows)
            {
                if (StringHelper.Equals(valueRow.Name, name, false, false, false))
                {
                    if (!valueRow.IsValueNull())
                        return Convert.ChangeType(valueRow.Value, (TypeCode)valueRow.TypeCode, System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return defaultValue;
        }
        #endregion


        #region GetValueTypeCode
        public virtual System.TypeCode GetValueTypeCode(string name)
        {
            var valueRows = Row.GetValueRows();
            foreach (var valueRow in valueRows)
            {
                if (StringHelper.Equals(valueRow.Name, name, false, false, false))
                {
                    return (System.TypeCode)valueRow.TypeCode;
                }
            }

            // Object is also the code stored for a null value, so a missing name and a null value
            // look the same here.
            return System.TypeCode.Object;
        }
        #endregion


        #region GetValueNames
        public virtual string[] GetValueNames()
        {
            var arrayList = new System.Collections.ArrayList();
            foreach (var row in Row.GetValueRows())
                arrayList.Add(row.Name);

            return (string[])arrayList.ToArray(typeof(string));
        }
        #endregion


        #region GetSubKeyNames
        public virtual string[] GetSubKeyNames()
        {
            var arrayList = new System.Collections.ArrayList();
            foreach (var row in Row.GetKeyRows())
                arrayList.Add(row.Name);

            return (string[])arrayList.ToArray(typeof(string));
        }
        #endregion


        #region Name
        public virtual string Name
        {
            get { return _name; }
        }
        #endregion


        #region HasValueName
        /// <summary>
        /// Compares names with ==, unlike the StringHelper comparison used by GetValue.
        /// </summary>
        public virtual bool HasValueName(string name)
        {
            foreach (var row in Row.GetValueRows())
            {
                if (row.Name == name) return true;
            }
            return false;
        }
        #endregion


        #region Parent
        public virtual IProperty Parent
        {
            get { return _parent; }
        }
        #endregion


        #region SubKeyCount
        public virtual int SubKeyCount
        {
            get { return Row.GetKeyRows().Length; }
        }
        #endregion


        #region ValueCount
        public virtual int ValueCount
        {
            get { return Row.GetValueRows().Length; }
        }
        #endregion


        #region CreateSubKey
        /// <summary>
        /// Walks the path like OpenSubKey, adding a key row for each segment that does not exist
        /// yet. Existing keys are reused, so calling it twice with one path adds no rows.
        /// </summary>
        public virtual IProperty CreateSubKey(string subkey)
        {
            char[] separators = new char[] { '\\', Path.AltDirectorySeparatorChar };

            // Open this key if <i>name</i> is null or empty.
            if (StringHelper.IsNullOrEmpty(subkey, true))
            {
                return this;
            }

            // ==== Loop through the sub keys ====

            IProperty innerKey = null;
            string[] builder = subkey.Split(separators);
            System.Collections.ArrayList arrKeyName = new System.Collections.ArrayList();
            foreach (string s in builder)
            {
                // Ignore if the name is either empty or null.
                if (StringHelper.IsNullOrEmpty(s, true)) continue;

                if (null == innerKey) // Scan the name until a key is found.
                {
                    // A single segment with no separator, so OpenSubKey returns the child or null
                    // and never this key.
                    innerKey = OpenSubKey(s);
                    if (null == innerKey)
                    {
                        // IProperty object is not found, create a new one and cache it.
                        var newRow = DataSet.Key.AddKeyRow(Row, s);
                        innerKey = CreateProperty();
                        (innerKey as Property).InitializeData(this, newRow);

                        _children[s] = new WeakReference(innerKey);
                    }
                }
                else // Append to the path if any subsequent key is Found.
                {
                    arrKeyName.Add(s);
                }
            }

            // If sub key isn't found, return this key.
            if (null == innerKey) return this;

            // If there are no sub key in the rest path, return sub key.
            if (0 == arrKeyName.Count) return innerKey;

            return innerKey.CreateSubKey(string.Join(Path.DirectorySeparatorChar.ToString(), (string[])arrKeyName.ToArray(typeof(string))));
        }
        #endregion


        #region DeleteSubKey
        /// <summary>
        /// A null or empty path opens this key itself, so this key's own row is the one deleted.
        /// </summary>
        public virtual void DeleteSubKey(string subkey)
        {
            var prop = OpenSubKey(subkey) as Property;

            // If the targeted sub key isn't found, nothing to delete.
            if (null == prop) return;

            // If the targeted sub key has children, can't remove.
            if (prop.SubKeyCount > 0)
            {
                Log.Error("Property key has subkeys and recursive removes are not supported by this method.");
                throw new InvalidOperationException("Property key has subkeys and recursive removes are not supported by this method.");
            }

            // Delete the sub key
            var subrow = prop.Row;
            // Deleting an Added row removes it outright, so it never reaches Save. An existing row
            // is marked Deleted and removed from the database on Save.
            subrow.Delete();

            var parentProp = prop.Parent as Property;
            if (null != parentProp) parentProp._children.Remove(prop.Name);
        }
        #endregion


        #region DeleteSubKeyTree
        public virtual void DeleteSubKeyTree(string subkey)
        {
            var prop = OpenSubKey(subkey) as Property;

            // If the targeted sub key isn't found, nothing to delete.
            if (null == prop) return;

            // Delete the sub key
            var subrow = prop.Row;
            subrow.Delete();

            var parentProp = prop.Parent as Property;
            if (null != parentProp) parentProp._children.Remove(prop.Name);
        }
        #endregion


        #region DeleteValue
        public virtual void DeleteValue(string name)
        {
            var valueRows = Row.GetValueRows();
            foreach (var valueRow in valueRows)
            {
                if (StringHelper.Equals(valueRow.Name, name, false, false, false))
                {
                    valueRow.Delete();
                    // Only the first value with a matching name is deleted.
                    break;
                }
            }
        }
        #endregion


        #region SetValue.TypeCode
        public virtual void SetValue(string name, object value)
        {
            // A null value is stored with TypeCode.Object and a null string.
            TypeCode typeCode = (null == value) ? TypeCode.Object : Type.GetTypeCode(value.GetType());

            SetValue(name, value, typeCode);
        }
        #endregion


        #region SetValue.TypeCode
        public virtual void SetValue(string name, object value, TypeCode typeCode)
        {
            int code = Convert.ToInt32(typeCode);

            string strValue = (null == value) ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

            var valueRows = Row.GetValueRows();
            foreach (var valueRow in valueRows)
            {
                if (StringHelper.Equals(valueRow.Name, name, false, false, false))
                {
                    // When both type and text are unchanged the row is not touched, so Save finds
                    // nothing to write for it.
                    if (valueRow.TypeCode == code)
                    {
                        if (valueRow.IsValueNull())
                        {
                            if (null == strValue) return;
                        }
                        else if (valueRow.Value == strValue)
                        {
                            return;
                        }
                    }
                    valueRow.Value = strValue;
                    valueRow.TypeCode = code;
                    return;
                }
            }

            // No value with this name exists yet, so a new row is added under this key.
            var valueTable = ((DataSetProperty)Row.Table.DataSet).Value;
            valueTable.AddValueRow(Row, name, code, strValue);
        }
        #endregion


        #region RenameSubKey
        public virtual void RenameSubKey(string orgName, string newName)
        {
            var prop = OpenSubKey(orgName) as Property;

            // If the targeted sub key isn't found, nothing to rename.
            if (null == prop) return;

            // Rename the sub key
            var subrow = prop.Row;
            // The name is assigned only when it differs, so an unchanged name leaves the row as it
            // is for Save.
            if (subrow.Name != newName)
            {
                subrow.Name = newName;
                var parentProp = prop.Parent as Property;
                if (null != parentProp) parentProp._children.Remove(prop._name);
                prop._name = newName;
            }
        }
        #endregion


        #region RenameValue
        public virtual void RenameValue(string orgName, string newName)
        {
            var valueRows = Row.GetValueRows();
            foreach (var valueRow in valueRows)
            {
                if (StringHelper.Equals(valueRow.Name, orgName, false, false, false))
                {
                    if (valueRow.Name != newName)
                    {
                        valueRow.Name = newName;
                    }
                    // Only the first value with a matching name is renamed.
                    break;
                }
            }
        }
        #endregion


        #region Save
        public virtual void Save()
        {
            // Only the root key writes to the database; any other key passes the call up its
            // parent chain, so saving a child saves the whole tree.
            var parent = Parent as Property;
            if (null == parent)
            {
                if (!_dsProperty.HasChanges()) return;

                var current = _dsProperty;
                DataTable changesKeyTbl = _dsProperty.Key.GetChanges();
DataTable changesValueTbl = _dsProperty.Value.GetChanges();

                // Key changes are written before value changes, so a newly inserted key already
                // has its database id when its values are handled.
                if ((null != changesKeyTbl) && (0 < changesKeyTbl.Rows.Count))
                {
                    foreach (DataRow row in changesKeyTbl.Rows)
                    {
                        // Determine whether the specific row was changed.
                        switch (row.RowState)
                        {
                            case DataRowState.Added:

                                // Insert new row.
                                VelvovoProperty propertyInfo1 = new VelvovoProperty()
                                {
                                    PropertyKey = row.Field<long>("ID"),
                                    Name = row["Name"].ToString()
                                };

                                if (row["ParentId"] != System.DBNull.Value)
                                    propertyInfo1.ParentKey = row.Field<long>("ParentId");
                                


                                // Insert the new row.
                                long? newId = DBPropertyRepository.AddNew(propertyInfo1);

                                // The changes table from GetChanges is a separate copy, so this id
                                // rewriting only affects rows still to be visited in this loop. A
                                // child key is inserted under the database id only if it comes
                                // after its parent in the table. For example, parent Id 3 is
                                // inserted and AddNew returns 120; a later child with ParentId 3
                                // is then sent with ParentId 120.
                                if (newId != null)
                                {
                                    //Update Children's Parent ID
                                    var childRows = changesKeyTbl.Select(String.Format("ParentId = {0}", row["Id"]));
                                    foreach (var keyRow in childRows)
                                    {
                                        keyRow["ParentId"] = newId;
                                    }

                                    //Update Value's Property ID.
                                    if (changesValueTbl != null)
                                    { 
                                        var valueRows = changesValueTbl.Select(String.Format("KeyId = {0}", row["Id"]));
                                        foreach(var valRow in valueRows)
                                        {
                                            valRow["KeyId"] = newId;
                                        }
                                    }

                                    //Update ID of the entity being saved in order to avoid duplicte key found error.
                                    var keyRow1 = _dsProperty.Key.Select(String.Format("Id = {0}", row["Id"])).FirstOrDefault();
                                    if (keyRow1 != null)
                                    {
                                        keyRow1["Id"] = newId;
                                    }
                                }
                                break;

                            case DataRowState.Modified:

                                // Update row.
                                VelvovoProperty propertyInfo2 = new VelvovoProperty();
                                propertyInfo2.PropertyKey = row.Field<long>("ID");

                                if (row["ParentId"] != System.DBNull.Value)
                                    propertyInfo2.ParentKey = row.Field<long>("ParentId");
                                
                                propertyInfo2.Name = row["Name"].ToString();

                                DBPropertyRepository.Update(propertyInfo2);
                                break;

                            // A Deleted row's current values cannot be read, so the id is taken
                            // from the Original version.
                            case DataRowState.Deleted:

                                // Delete row.
                                DBPropertyRepository.Delete((long)row["ID", DataRowVersion.Original]);
                                break;
                        }
                    }
                }
                if ((null != changesValueTbl) && (0 < changesValueTbl.Rows.Count))
                {
                    // This loop walks the dataset's own Value table, not the changes copy, so the
                    // new ids written below land in the rows that are kept.
                    foreach (DataRow row in _dsProperty.Value.Rows)
                    {
                        switch (row.RowState)
                        {
                            // Insert.
                            case DataRowState.Added:
                                var propertyValueInfo = new VelvovoPropertyValue();
                                propertyValueInfo.PropertyValueKey = row.Field<long>("ID");
                                propertyValueInfo.PropertyKey = row.Field<long>("KeyId");
                                propertyValueInfo.Name = row["Name"].ToString();
                                propertyValueInfo.TypeCode = row.Field<int>("TypeCode");
                                propertyValueInfo.Value = row.IsNull("Value") ? null : row["Value"].ToString();

                                //Insert the new row.
                                var newValId = DBPropertyValueRepository.AddNew(propertyValueInfo);

                                //Update ID of the entity being saved in order to avoid duplicte key found error.
                                row["ID"] = newValId;
                                break;
                            // Update.
                            case DataRowState.Modified:
                                var propertyValueInfo1 = new VelvovoPropertyValue();
                                propertyValueInfo1.PropertyValueKey = row.Field<long>("ID");
                                propertyValueInfo1.PropertyKey = row.Field<long>("KeyId");
                                propertyValueInfo1.Name = row["Name"].ToString();
                                propertyValueInfo1.TypeCode = row.Field<int>("TypeCode");
                                propertyValueInfo1.Value = row.IsNull("Value") ? null : row["Value"].ToString();

                                DBPropertyValueRepository.Update(propertyValueInfo1);
                                break;

                            // Delete.
                            case DataRowState.Deleted:
                                DBPropertyValueRepository.Delete((long)row["ID", DataRowVersion.Original]);
                                break;
                        }
                    }
                }
                _dsProperty.Merge(current);
                // AcceptChanges marks every row Unchanged and drops Deleted rows, so the next Save
                // sends only later edits. If a repository call throws first, this line is not
                // reached and every row keeps its pending state.
                _dsProperty.AcceptChanges();
            }
            else
            {
                if (null != parent) parent.Save();
            }
        }
        #endregion


        #region Row
        /// <summary>
        /// The row is held only weakly. If it has been collected, or belongs to a different
        /// dataset, it is found again by parent id and name. This is why names must stay unique
        /// among siblings.
        /// </summary>
        protected virtual DataSetProperty.KeyRow Row
        {
            get
            {
                DataSetProperty dsProperty = DataSet;

                var keyRow = (DataSetProperty.KeyRow)_row.Target;
                if (null != keyRow && keyRow.Table.DataSet == dsProperty) return keyRow;

                var keyDataTable = dsProperty.Key;
                var parentKey = Parent as Property;
                var parentRow = (null == parentKey) ? null : parentKey.Row;

                string strKeyFilter = (null == parentRow)
                    ? string.Format("ParentId IS NULL AND Name = '{0}'", EscapeFilterValue(_name))
                    : string.Format("ParentId = {0} AND Name = '{1}'", parentRow.Id, EscapeFilterValue(_name));
                var keyRows = keyDataTable.Select(strKeyFilter);
                // Throws IndexOutOfRangeException when no row matches this key's parent and name.
                keyRow = (DataSetProperty.KeyRow)keyRows[0];
                _row.Target = keyRow;
                return keyRow;
            }
        }
        #endregion


        #region DataSet
        protected virtual DataSetProperty DataSet
        {
            get
            {
                var parentKey = Parent as Property;
                // Only a root key holds the dataset; every other key reaches it through its
                // parents.
                return (null == parentKey) ? _dsProperty : parentKey.DataSet;
            }
        }
        #endregion
        #region ID
        /// <summary>
        /// Property getting the Id.
        /// </summary>
        /// <value> The Id of the key row.
        /// </value>
        public override long ID
        {
            get
            {
                return Row.Id;
            }
            // Assignments are discarded; the id always comes from the key row.
            set
            {
            }
        }
        #endregion


        #region ICloneable メンバ

        #region Clone
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public virtual object Clone()
        {
            if (null == _parent)
            {
                // DataSet.Clone copies the schema only; rows are copied below.
                var cloneDS = _dsProperty.Clone() as DataSetProperty;

                // Select with no filter returns current rows, so rows marked Deleted are not
                // copied.
                var keyRows = _dsProperty.Key.Select();
                var keyTable = cloneDS.Key;
                keyTable.BeginLoadData();
                foreach (DataRow row in keyRows)
                {
                    // Loading without accepting changes leaves every copied row Added, so saving
                    // the clone inserts all of them as new records.
                    keyTable.LoadDataRow(row.ItemArray, false);
                }
                keyTable.EndLoadData();

                var valueRows = _dsProperty.Value.Select();
                var valueTable = cloneDS.Value;
                valueTable.BeginLoadData();
                foreach (DataRow row in valueRows)
                {
                    valueTable.LoadDataRow(row.ItemArray, false);
                }
                valueTable.EndLoadData();

                DataSetProperty.KeyRow keyRow = null;
                // Find Root KeyRow
                if (0 != cloneDS.Key.Count)
                {
                    // The first key row is taken as the root of the copy. An empty source gets a
                    // fresh Root row, as Create does.
                    keyRow = cloneDS.Key[0];
                }
                else
                {
                    keyRow = cloneDS.Key.NewKeyRow();
                    keyRow.Name = "Root";
                    cloneDS.Key.AddKeyRow(keyRow);
                }

                // Create unopened Property object with the new dataset.
                var property = CreateProperty();

                // Initialize the data.
                property.InitializeData(_instance, cloneDS, keyRow);

                // Return the Property object.
                return property;
            }
            else
            {
                // Cloning a child copies the whole tree from the root and then opens this key by
                // name in the copy, creating it there if missing.
                var clonedParent = (_parent as Property).Clone() as Property;
                return clonedParent.CreateSubKey(_name);
            }
        }
        #endregion

        #endregion


        /// <summary>
        /// The logger is named after Property, the declaring type of the static initializer.
        /// </summary>
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    public class PropertyEventArgs : EventArgs, IPropertyEventArgs
    {
        #region Fields
        #region properties
        /// <summary>
        /// Field mapping to Properties property
        /// </summary>
        private IProperties properties;
        #endregion
        #region key
        /// <summary>
        /// Field mapping to Key property
        /// </summary>
        private string key;
        #endregion
        #region newValue
        /// <summary>
        /// Field mapping to NewValue property
        /// </summary>
        private object newValue;
        #endregion
        #region oldValue
        /// <summary>
        /// Field mapping to OldValue property
        /// </summary>
        private object oldValue;
        #endregion
        #endregion
        #region IPropertyEventArgs Members

        #region Properties
        /// <summary>
        /// Gets the property information object.
        /// </summary>
        /// <value>The property information object.</value>
        public IProperties Properties
        {
            get { return properties; }
        }
        #endregion
        #region Key
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key
        {
            get { return key; }
        }
        #endregion
        #region NewValue
        /// <summary>
        /// Gets the new value.
        /// </summary>
        /// <value>The new value.</value>
        public object NewValue
        {
            get { return newValue; }
        }
        #endregion
        #region OldValue
        /// <summary>
        /// Gets the old value.
        /// </summary>
        /// <value>The old value.</value>
        public object OldValue
        {
            get { return oldValue; }
        }
        #endregion
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEventArgs"/> class.
        /// </summary>
        /// <param name="properties">Changed property.</param>
        /// <param name="key">The key.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public PropertyEventArgs(IProperties properties, string key, object oldValue, object newValue)
        {
            // The constructor takes the old value before the new one.
            this.properties = properties;
            this.key = key;
            this.oldValue = oldValue;
            this.newValue = newValue;
        }
    }
}
