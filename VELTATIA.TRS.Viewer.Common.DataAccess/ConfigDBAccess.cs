/*
 * Runs every statement through the inherited _dbAccess with '?' markers, and each parameter list
 * is built in the order of its markers, so an edit to the SQL must keep the two in step. Queries
 * go through Query or QueryVelvovo, which map each result row with the Util.Db2 converters. Writes
 * report true when at least one row changed. Only UpdateVELVOVOConfigs commits with
 * HandleTransaction or calls Rollback itself; the other writes call neither.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.Common.DataAccess
{
    /// <summary>
    /// Settings rows in VWR_Config (ConfigKey, ConfigEntry, ConfigValue, ConfigType) and in the
    /// platform table VELVOVO_CONFIG (ConfigKey, ConfigName, ValueName, StringValue).
    /// </summary>
    public class ConfigDBAccess : GeneralDBAccess, IConfigDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both selects return the four columns that the mappers below read by name.
        /// </summary>
        private const string SELECT_CONFIG = "SELECT ConfigKey, ConfigEntry, ConfigValue, ConfigType FROM VWR_Config";
        private const string SELECT_VELVOVO_CONFIG = "SELECT ConfigKey, ConfigName, ValueName, StringValue FROM VELVOVO_CONFIG";

        public ConfigDBAccess()
        {
        }

        public ConfigDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public ConfigEntity GetConfigByConfigEntry(string configEntry)
        {
            // ConfigEntry is matched exactly; with no row the result is null, and with several it
            // is the first one returned.
            return Query(SELECT_CONFIG + " WHERE ConfigEntry = ?", Param("ConfigEntry", configEntry)).FirstOrDefault();
        }

        public ConfigEntity GetConfigByConfigKey(int configKey)
        {
            // Null when no row has the key.
            return Query(SELECT_CONFIG + " WHERE ConfigKey = ?", Param("ConfigKey", configKey)).FirstOrDefault();
        }

        public List<ConfigEntity> GetConfigsByPrefix(string prefix)
        {
            // The prefix is matched literally: LIKE wildcards in it are escaped.
            var pattern = (prefix ?? string.Empty).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
            // Example: prefix "Mail_" becomes "Mail\_%", and a null prefix becomes "%", which
            // selects every row with a non-null entry; rows come in key order.
            return Query(SELECT_CONFIG + " WHERE ConfigEntry LIKE ? ORDER BY ConfigKey", Param("ConfigEntry", pattern));
        }

        public bool AddConfig(ConfigEntity config)
        {
            // ConfigKey is not supplied, and the enum is stored as its int value, which Query
            // casts back.
            const string sql = "INSERT INTO VWR_Config (ConfigEntry, ConfigValue, ConfigType) VALUES (?, ?, ?)";
            return _dbAccess.ExecuteNonQuery(sql, new List<DbParameter>
            {
                Param("ConfigEntry", config.ConfigEntry), Param("ConfigValue", config.ConfigValue), Param("ConfigType", (int)config.ConfigType)
            }) > 0;
        }

        public bool UpdateConfigByEntry(ConfigEntity config)
        {
            // Every row with this entry is changed; true if at least one was.
            const string sql = "UPDATE VWR_Config SET ConfigValue = ?, ConfigType = ? WHERE ConfigEntry = ?";
            return _dbAccess.ExecuteNonQuery(sql, new List<DbParameter>
            {
                Param("ConfigValue", config.ConfigValue), Param("ConfigType", (int)config.ConfigType), Param("ConfigEntry", config.ConfigEntry)
            }) > 0;
        }

        public bool UpdateConfigByKey(ConfigEntity config)
        {
            // Keyed by ConfigKey, so this update can also rename the entry.
            const string sql = "UPDATE VWR_Config SET ConfigEntry = ?, ConfigValue = ?, ConfigType = ? WHERE ConfigKey = ?";
            return _dbAccess.ExecuteNonQuery(sql, new List<DbParameter>
            {
                Param("ConfigEntry", config.ConfigEntry), Param("ConfigValue", config.ConfigValue),
                Param("ConfigType", (int)config.ConfigType), Param("ConfigKey", config.ConfigKey)
            }) > 0;
        }

        public bool DeleteConfig(int configKey)
        {
            // False when no row has the key.
            return _dbAccess.ExecuteNonQuery("DELETE FROM VWR_Config WHERE ConfigKey = ?", new List<DbParameter> { Param("ConfigKey", configKey) }) > 0;
        }

        public List<VELVOVOConfig> GetVELVOVOConfigs(string configName)
        {
            // An empty list when the name has no values.
            return QueryVelvovo(SELECT_VELVOVO_CONFIG + " WHERE ConfigName = ? ORDER BY ConfigKey", Param("ConfigName", configName));
        }

        public VELVOVOConfig GetVELVOVOConfigByNameAndValue(string valueName, string configName)
        {
            // The method takes valueName first, and the SQL matches on it first too; null when the
            // pair is not stored.
            return QueryVelvovo(SELECT_VELVOVO_CONFIG + " WHERE ValueName = ? AND ConfigName = ?",
                Param("ValueName", valueName), Param("ConfigName", configName)).FirstOrDefault();
        }

        /// <summary>Writes each value by its section and name; a pair not stored yet is added.</summary>
        public bool UpdateVELVOVOConfigs(List<VELVOVOConfig> configs)
        {
            try
            {
                // A null list writes nothing but is still committed and reported as true.
                foreach (var config in configs ?? new List<VELVOVOConfig>())
                {
                    var updated = _dbAccess.ExecuteNonQuery("UPDATE VELVOVO_CONFIG SET StringValue = ? WHERE ConfigName = ? AND ValueName = ?",
                        new List<DbParameter> { Param("StringValue", config.StringValue), Param("ConfigName", config.ConfigName), Param("ValueName", config.ValueName) });
                    // Zero rows changed means the pair is not stored, so it is inserted; Key is
                    // not written, and pairs are matched by name and value name alone. Example:
                    // (Mail, Server, x) updates the stored row if there is one and otherwise adds
                    // it.
                    if (updated == 0)
                    {
                        _dbAccess.ExecuteNonQuery("INSERT INTO VELVOVO_CONFIG (ConfigName, ValueName, StringValue) VALUES (?, ?, ?)",
                            new List<DbParameter> { Param("ConfigName", config.ConfigName), Param("ValueName", config.ValueName), Param("StringValue", config.StringValue) });
                    }
                }
                // Commits only after all pairs are written.
                HandleTransaction();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Cannot update the settings", ex);
                // A failure at any pair rolls back the pairs already written; the error is logged
                // and false is returned instead of a rethrow.
                Rollback();
                return false;
            }
        }

        private List<ConfigEntity> Query(string sql, params DbParameter[] parameters)
        {
            // ConfigType is cast from the stored int without a range check, so an unknown number
            // becomes an enum value with no name.
            return _dbAccess.ExecuteQuery(sql, parameters.ToList()).Rows.Cast<DataRow>().Select(row => new ConfigEntity
            {
                ConfigKey = Util.Db2Int(row["ConfigKey"]),
                ConfigEntry = Util.Db2String(row["ConfigEntry"]),
                ConfigValue = Util.Db2String(row["ConfigValue"]),
                ConfigType = (ConfigType)Util.Db2Int(row["ConfigType"])
            }).ToList();
        }

        private List<VELVOVOConfig> QueryVelvovo(string sql, params DbParameter[] parameters)
        {
            return _dbAccess.ExecuteQuery(sql, parameters.ToList()).Rows.Cast<DataRow>().Select(row => new VELVOVOConfig
            {
                Key = Util.Db2Long(row["ConfigKey"]),
                ConfigName = Util.Db2String(row["ConfigName"]),
                ValueName = Util.Db2String(row["ValueName"]),
                StringValue = Util.Db2String(row["StringValue"])
            }).ToList();
        }

        private static DbParameter Param(string name, object value)
        {
            return new DbParameter { Name = name, Value = value };
        }
    }
}
