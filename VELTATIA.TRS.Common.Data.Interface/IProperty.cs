using System;
using System.Data.SqlTypes;

namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary>
    /// A key of a property tree (registry-like): named values and sub keys addressed by paths
    /// separated by '/' or '\'.
    /// </summary>
    public interface IProperty
    {
        long ID { get; }
        object GetValue(string name);
        object GetValue(string name, object defaultValue);
        void SetValue(string name, object value);
        void SetValue(string name, object value, TypeCode typeCode);
        void DeleteValue(string name);
        string[] GetValueNames();
        bool HasValueName(string name);
        IProperty CreateSubKey(string subkey);
        IProperty OpenSubKey(string name);
        string[] GetSubKeyNames();
        void Save();
        IProperty Open(string instance, SqlInt64 propertyKey);
    }
}
