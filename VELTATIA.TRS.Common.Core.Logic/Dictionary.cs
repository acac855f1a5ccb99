using System;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Lists of names kept in a registry under System\Dictionary, one subkey a list; like the
    /// cluster lists, each name is stored as a value name.
    /// </summary>
    public class Dictionary
    {
        public const string DictionaryKeyName = "Dictionary";

        private readonly IRegistry _registry;

        public Dictionary(IRegistry registry)
        {
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        }

        /// <summary>
        /// The names of a list; a missing list reads as empty.
        /// </summary>
        public string[] GetNames(string listName)
        {
            IRegistryKey list = _registry.System.OpenSubKey(DictionaryKeyName, false)?.OpenSubKey(listName, false);
            return list == null ? new string[] { } : list.GetValueNames();
        }
    }
}
