/*
 * Holds IConfig entries in a typed list on top of CollectionBase and finds them by name. Both
 * lookups scan the list in order and compare names with the current culture, ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.Common.Configuration.Logic
{
    public class ConfigCollection : CollectionBase
    {
        public IConfig this[int index]
        {
            get { return (IConfig) List[index]; }
            set { List[index] = value; }
        }

        public int Add(IConfig value)
        {
            return List.Add(value);
        }

        public int IndexOf(IConfig value)
        {
            return List.IndexOf(value);
        }

        public IConfig GetFirst()
        {
            // Returns null on an empty list instead of throwing an out-of-range exception.
            return Count > 0 ? this[0] : null;
        }

        public IConfig GetLast()
        {
            return Count > 0 ? this[Count - 1] : null;
        }

        public void Insert(int index, IConfig value)
        {
            List.Insert(index, value);
        }

        public void Remove(IConfig value)
        {
            List.Remove(value);
        }

        public bool Contains(IConfig value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Returns a new collection holding the same entry objects, not copies; an unmatched name
        /// gives an empty collection, never null.
        /// </summary>
        public ConfigCollection GetConfigListByConfigName(string configName)
        {
            var configs = new ConfigCollection();
            foreach (IConfig config in List)
            {
                if (string.Equals(configName, config.DataModel.ConfigName, StringComparison.CurrentCultureIgnoreCase))
                {
                    configs.Add(config);
                }
            }
            return configs;
        }

        /// <summary>
        /// Returns the first entry whose config and value names both match, so with duplicates the
        /// earlier entry in list order wins; returns null when none match.
        /// </summary>
        public IConfig GetConfig(string configName, string configValueName)
        {
            foreach (IConfig config in List)
            {
                if (string.Equals(configName, config.DataModel.ConfigName, StringComparison.CurrentCultureIgnoreCase) && 
                    string.Equals(configValueName, config.DataModel.ValueName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return config;
                }
            }
            return null;
        }
    }
}
