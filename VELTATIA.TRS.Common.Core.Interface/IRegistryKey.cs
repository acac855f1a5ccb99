/*
 * Declares a tree of named keys. Each key has a parent, subkeys and named values, with calls to
 * read, write, rename, touch, delete and import them.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IRegistryKey
    {
        string Name { get; set; }
        IRegistryKey Parent { get; }

        /// <summary>
        /// Counts are exposed as int properties, while the names come back as string arrays from
        /// the Get calls.
        /// </summary>
        int SubKeyCount { get; }
        int ValueCount { get; }

        /// <summary>
        /// ignoreCase defaults to false when it is omitted.
        /// </summary>
        IRegistryKey OpenSubKey(string name, bool ignoreCase = false);

        object GetValue(string name);
        /// <summary>
        /// This overload takes a defaultValue argument besides the name.
        /// </summary>
        object GetValue(string name, object defaultValue);
        /// <summary>
        /// Returns a System.TypeCode, and SetValue has an overload that takes one.
        /// </summary>
        TypeCode GetValueTypeCode(string name);

        string[] GetValueNames();
        string[] GetSubKeyNames();
        IRegistryKey[] GetSubKeys();

        /// <summary>
        /// Import takes another IRegistryKey as its source.
        /// </summary>
        void Import(IRegistryKey registryKey);

        bool HasValueName(string name);

        IRegistryKey CreateSubKey(string subkey);

        /// <summary>
        /// Subkeys can be removed singly or as a tree, and values singly or all at once.
        /// </summary>
        void DeleteSubKey(string subkey);
        void DeleteSubKeyTree(string subkey);
        void DeleteValue(string name);
        void DeleteAllValues();

        void SetValue(string name, object value);
        void SetValue(string name, object value, TypeCode typeCode);

        void RenameSubKey(string orgName, string newName);
        void RenameValue(string orgName, string newName);

        void TouchSubKey(string subkey);
        void TouchValue(string name);
    }
}
