/*
 * Reads and writes configuration entries, each keyed by a config name and a value name and holding
 * a string value. Every lookup goes through AllConfigs, which loads all rows on first use, wraps
 * each row in a new instance from the injected factory, and caches the collection under one key.
 * Each write goes to the repository and then removes that key, so the next lookup reloads from the
 * database. Instance properties forward to DataModel, which holds all of an entry's state.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;


namespace VELTATIA.TRS.Common.Configuration.Logic
{
    public class Config : NameObject, IConfig
    {
        public Config()
        {
            Name = string.Empty;
        }

        private string _valuename = string.Empty;

        public string ValueName { get { return DataModel.ValueName; } set { DataModel.ValueName = value; } }

        private string _stringvalue = string.Empty;

        public string StringValue { get { return DataModel.StringValue; } set { DataModel.StringValue = value; } }

        public override string Name { get { return DataModel.ConfigName; } set { DataModel.ConfigName = value; } }

        public override long ID { get { return DataModel.ConfigKey; } set { DataModel.ConfigKey = value; } }

        /// <summary>
        /// Backing row model for Name, ID, ValueName and StringValue; replacing it replaces all
        /// four at once, as AllConfigs does for each loaded row.
        /// </summary>
        public VelvovoConfig DataModel { get; set; } = new VelvovoConfig();

        public override string ToString()
        {
            return StringValue;
        }

        #region new DI
        [Dependency]
        public Func<IConfig> CreateConfigInstance { get; set; }
        [Dependency]
        public Lazy<IDBConfigRepository> GetDBConfigRepository { get; set; }
        #endregion

        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        public IConfig CreateConfig()
        {
            return CreateConfigInstance();
        }

        [Dependency]
        public Lazy<ICacheFactory> CacheFactory { get; set; }

        /// <summary>
        /// The cache region is named by the type's full name, so every instance reads and clears
        /// the same list.
        /// </summary>
        protected ICacheManager CacheManager => CacheFactory.Value.GetCacheManager(typeof(Config).FullName);

        private const string AllConfigsCacheKey = "AllConfigsCache";

        /// <summary>
        /// The lock is static so it covers all instances, and only one thread at a time loads the
        /// list from the database.
        /// </summary>
        private static readonly object LockedObj = new object();

        private ConfigCollection AllConfigs
        {
            get
            {
                // One read of the cache: a Contains then GetData pair could see the list cleared
                // by another thread (a Save) in between and hand back null.
                ConfigCollection configs = CacheManager.GetData(AllConfigsCacheKey) as ConfigCollection;
                if (configs != null)
                {
                    return configs;
                }
                lock (LockedObj)
                {
                    // This is checked again under the lock, so a thread that waited here finds the
                    // list another thread just stored and skips a second database load.
                    configs = CacheManager.GetData(AllConfigsCacheKey) as ConfigCollection;
                    if (configs != null)
                    {
                        return configs;
                    }
                    var ds = GetDBConfigRepository.Value.GetAllConfigs();
                    configs = new ConfigCollection();
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        var config = CreateConfig();
                        config.DataModel = config.Data2Object(row);
                        configs.Add(config);
                    }
                    CacheManager.AddOrUpdate(AllConfigsCacheKey, configs);
                }

                return configs;
            }
        }

        public CollectionBase GetAllConfigs()
        {
            return AllConfigs;
        }

        public CollectionBase GetConfigList(string configName)
        {
            return AllConfigs.GetConfigListByConfigName(configName);
        }

        public IConfig GetConfig(string configName, string configValueName)
        {
            // A missing pair yields a new empty instance rather than null, so callers can go
            // straight to GetInt32 or GetBoolean with a default.
            return AllConfigs.GetConfig(configName, configValueName) ?? CreateConfig();
        }

        public void ClearConfigList(string configName)
        {
            GetDBConfigRepository.Value.DeletebyName(configName);
            ClearCache();
        }

        public bool ConfigExists(string configName, string configValueName)
        {
            return AllConfigs.GetConfig(configName, configValueName) != null;
        }

        public void Save()
        {
            // Matching is by Name and ValueName, ignoring case; when a row exists, its key is
            // copied into ID so UpdateDb changes that row instead of adding a duplicate.
            var original = AllConfigs.GetConfig(Name, ValueName);
            if (original != null)
            {
                ID = original.DataModel.ConfigKey;
                UpdateDb();
            }
            else
            {
                InsertDb();
            }
            ClearCache();
        }

        public int GetInt32(int defaultValue)
        {
            try
            {
                // Text the helper treats as null or empty returns the default; text that is not a
                // whole number, such as "4.2", or lies outside the int range, such as
                // "3000000000", makes Convert throw and also returns the default, while "42" gives
                // 42.
                return StringHelper.IsNullOrEmpty(StringValue, true)
                    ? defaultValue : Convert.ToInt32(StringValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public bool GetBoolean(bool defaultValue)
        {
            try
            {
                // Convert.ToBoolean accepts only "True" or "False" in any letter case, so values
                // such as "1" or "yes" throw and fall back to the default.
                return Convert.ToBoolean(StringValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void ClearCache()
        {
            if (CacheManager.Contains(AllConfigsCacheKey))
                CacheManager.RemoveData(AllConfigsCacheKey);
        }

        public void InsertDb()
        {
            // The repository's return value is taken as the new row key, and the cache is cleared
            // so the new row shows up in later lookups.
            ID = Convert.ToInt64(GetDBConfigRepository.Value.AddNew(DataModel));
            ClearCache();
        }

        public void DeleteDb()
        {
            GetDBConfigRepository.Value.Delete(ID);
            ClearCache();
        }

        public void UpdateDb()
        {
            GetDBConfigRepository.Value.Update(DataModel);
            ClearCache();
        }

        public VelvovoConfig Data2Object(DataRow row)
        {
            return row.ConvertToModel<VelvovoConfig>();
        }
    }
}
