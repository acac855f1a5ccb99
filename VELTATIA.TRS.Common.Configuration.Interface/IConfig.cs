/*
 * Declares one configuration entry, identified by a name and a value name, whose values live in a
 * VelvovoConfig data model. It also declares lookups by name, a conversion from a DataRow, and the
 * insert, update and delete of the model in the database.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface IConfig : IDisposable
    {
        long ID { get; set; }

        string Name { get; set; }

        string ValueName { get; set; }

        string StringValue { get; set; }

        VelvovoConfig DataModel { get; set; }

        IConfig CreateConfig();

        IConfig GetConfig(string configName, string configValueName);

        CollectionBase GetConfigList(string configName);

        bool ConfigExists(string configName, string configValueName);

        int GetInt32(int defaultValue);

        void Save();

        void ClearCache();

        void InsertDb();

        void UpdateDb();

        void DeleteDb();

        VelvovoConfig Data2Object(DataRow row);
    }
}
