using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.ISM.Admin.Logic.Dialogs
{
    /// <summary>
    /// The copy folders and compile output folders of the administration: named folder locations
    /// kept as configuration values, the config name telling the list, the value name the folder's
    /// name and the string value its location.
    /// </summary>
    public class FolderManagementLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string CopyFolder => "Copy Folder";
        public string CompileOutputFolder => "Compile Output Folder";

        #region Validation keys
        public const int NameRequired = 1;
        public const int LocationRequired = 2;
        public const int NameExists = 3;
        public const int LocationExists = 4;
        #endregion

        [Dependency]
        public Func<IConfig> GetConfigInstance { get; set; }

        #region Copy folders
        public void AddnewCopyfolder(string name, string location)
        {
            Add(CopyFolder, name, location);
        }

        public void ModifyCopyfolder(string selectedFolder, string name, string location)
        {
            Modify(CopyFolder, selectedFolder, name, location);
        }

        public void DeleteCopyfolder(string name)
        {
            Delete(CopyFolder, name);
        }

        public IDictionary<int, object> ValidateAddnewCopyfolder(string name, string location)
        {
            return Validate(CopyFolder, null, name, location);
        }

        public IDictionary<int, object> ValidateModifyCopyfoder(string selectedFolder, string name, string location)
        {
            return Validate(CopyFolder, selectedFolder, name, location);
        }
        #endregion

        #region Output folders
        public void AddnewOuputfolder(string name, string location)
        {
            Add(CompileOutputFolder, name, location);
        }

        public void ModifyOuputfolder(string selectedFolder, string name, string location)
        {
            Modify(CompileOutputFolder, selectedFolder, name, location);
        }

        public void DeleteOutputfolder(string name)
        {
            Delete(CompileOutputFolder, name);
        }

        public IDictionary<int, object> ValidateAddnewOutputfolder(string name, string location)
        {
            return Validate(CompileOutputFolder, null, name, location);
        }

        public IDictionary<int, object> ValidateModifyOutputfolder(string selectedFolder, string name, string location)
        {
            return Validate(CompileOutputFolder, selectedFolder, name, location);
        }
        #endregion

        /// <summary>
        /// A location as it is stored: trimmed and ending in a path separator, so that a path under
        /// the folder starts with it. Empty stays empty.
        /// </summary>
        public string UpdateLocationfolder(string location)
        {
            var result = (location ?? string.Empty).Trim();
            if (result.Length > 0 && !result.EndsWith("\\") && !result.EndsWith("/"))
            {
                result += "\\";
            }

            return result;
        }

        #region Private Methods
        private IEnumerable<IConfig> Folders(string configName)
        {
            return GetConfigInstance().GetConfigList(configName).Cast<IConfig>();
        }

        private void Add(string configName, string name, string location)
        {
            var config = GetConfigInstance();
            config.Name = configName;
            config.ValueName = name;
            config.StringValue = location;
            config.Save();
            Log.InfoFormat("{0} [{1}] added at [{2}]", configName, name, location);
        }

        /// <summary>
        /// Renames and moves the folder stored under selectedFolder; an unknown folder is an error.
        /// </summary>
        private void Modify(string configName, string selectedFolder, string name, string location)
        {
            var config = Find(configName, selectedFolder)
                ?? throw new ArgumentException($"{configName} [{selectedFolder}] is not found.", nameof(selectedFolder));
            config.ValueName = name;
            config.StringValue = location;
            config.UpdateDb();
            Log.InfoFormat("{0} [{1}] changed to [{2}] at [{3}]", configName, selectedFolder, name, location);
        }

        private void Delete(string configName, string name)
        {
            var config = Find(configName, name)
                ?? throw new ArgumentException($"{configName} [{name}] is not found.", nameof(name));
            config.DeleteDb();
            Log.InfoFormat("{0} [{1}] deleted", configName, name);
        }

        private IConfig Find(string configName, string name)
        {
            return Folders(configName).FirstOrDefault(f => string.Equals(f.ValueName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The problems of a folder to add (selectedFolder null) or to modify, by validation key,
        /// each with the value at fault; empty when the folder may be saved. Names compare without
        /// case, locations as stored; the folder being modified does not clash with itself.
        /// </summary>
        private IDictionary<int, object> Validate(string configName, string selectedFolder, string name, string location)
        {
            var result = new Dictionary<int, object>();
            if (string.IsNullOrWhiteSpace(name))
            {
                result.Add(NameRequired, name);
            }

            if (string.IsNullOrWhiteSpace(location))
            {
                result.Add(LocationRequired, location);
            }

            if (result.Count > 0)
            {
                return result;
            }

            var others = Folders(configName)
                .Where(f => selectedFolder == null || !string.Equals(f.ValueName, selectedFolder, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (others.Any(f => string.Equals(f.ValueName, name, StringComparison.OrdinalIgnoreCase)))
            {
                result.Add(NameExists, name);
            }

            var stored = UpdateLocationfolder(location);
            if (others.Any(f => string.Equals(f.StringValue, stored, StringComparison.OrdinalIgnoreCase)))
            {
                result.Add(LocationExists, location);
            }

            return result;
        }
        #endregion
    }
}
