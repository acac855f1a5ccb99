using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Reads and edits ELNEREN folder mapping entries, stored as config values under _configName, plus
    /// the separator list. Adds and deletes are always audited; modifications only when StringValue
    /// changes.
    /// </summary>
    public class ELNERENFolderMapping : BaseLogic
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Tells ValidateELNERENSetting which duplicate rule to apply. Inside this class it hides any
        /// other type named Operation.
        /// </summary>
        public enum Operation
        {
            New = 0,
            Modify = 1,
            Delete = 2
        }

        [Dependency]
        public Func<IConfig> GetConfig { get; set; }

        [Dependency]
        public Func<ElnerenUtility> GetElnerenUtility { get; set; }

        /// <summary>
        /// This global variable contains the detail of config name. It is used to get the detail of the file tag and string value pair.
        /// </summary>
        private readonly string _configName = "ELNEREN Folder Mapping";

        /// <summary>
        /// This method is to get all Folder Mapping
        /// </summary>
        /// <returns>List<ElnerenFolderMappingModel></returns>
        public async Task<List<ElnerenFolderMappingModel>> GetAllFolderMapping()
        {
            try
            {
                List<ElnerenFolderMappingModel> lstModel = new List<ElnerenFolderMappingModel>();
                // Each entry's ValueName is a file tag. Text and FileTagDescription both receive
                // that tag's description.
                ConfigCollection configCollection = GetConfig().GetConfigList(_configName) as ConfigCollection;
                foreach (IConfig config in configCollection)
                {
                    string fileTagName = GetElnerenUtility().GetFileTagDescription(config.ValueName);
                    ElnerenFolderMappingModel configModel = new ElnerenFolderMappingModel
                    {
                        Text = fileTagName,
                        ValueName = config.ValueName,
                        FileTagDescription = fileTagName,
                        StringValue = config.StringValue
                    };
                    lstModel.Add(configModel);
                }
                return await Task.FromResult(lstModel);
            }
            catch (Exception ex)
            {
                Log.Error($"GetAllFolderMapping throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is to get all file tags
        /// </summary>
        /// <returns>ArrayList</returns>
        public async Task<ArrayList> GetAllFileTags()
        {
            try
            {
                ElnerenUtility sutil = GetElnerenUtility();
                return await Task.FromResult(sutil.GetFileTags());
            }
            catch (Exception ex)
            {
                Log.Error($"GetAllFileTags throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Get all Separators from the configuration.
        /// </summary>
        /// <returns>List<ConfigModel></returns>
        public async Task<List<ConfigModel>> GetAllSeparators()
        {
            try
            {
                // The config list name is matched exactly as written, spelling included.
                // UpdateSeparatorConfig uses the same string.
                ConfigCollection configCollection = GetConfig().GetConfigList("Elneren Seperator") as ConfigCollection;
                List<ConfigModel> lstModel = new List<ConfigModel>();
                foreach (IConfig config in configCollection)
                {
                    ConfigModel configModel = new ConfigModel
                    {
                        StringValue = config.StringValue,
                        ValueName = config.ValueName
                    };
                    lstModel.Add(configModel);
                }
                return await Task.FromResult(lstModel);
            }
            catch (Exception ex)
            {
                Log.Error($"GetAllSeparators throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Update Seperator settings
        /// </summary>
        /// <param name="separatorModel"></param>
        /// <returns></returns>
        public async Task<bool> UpdateSeparatorConfig(ConfigModel separatorModel)
        {
            try
            {
                ConfigCollection configCollection = GetConfig().GetConfigList("Elneren Seperator") as ConfigCollection;

                // Entries are matched by StringValue, and only ValueName changes. Only the first
                // match is updated. False means no entry had that StringValue.
                foreach (IConfig config in configCollection)
                {
                    if (config.StringValue == separatorModel.StringValue)
                    {
                        config.ValueName = separatorModel.ValueName;
                        config.UpdateDb();
                        return await Task.FromResult(true);
                    }
                }
                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateSeparatorConfig throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is to add a new folder mapping
        /// </summary>
        /// <param name="configModel"></param>
        /// <returns></returns>
        public async Task<bool> AddNewElnerenFolderMapping(ConfigModel configModel)
        {
            try
            {
                IConfig config = GetConfig().CreateConfig();
                config.Name = _configName;
                config.ValueName = configModel.ValueName;
                // StringValue is trimmed on add but ValueName is not. ModifyElnerenFolderMapping
                // stores both untrimmed.
                config.StringValue = configModel.StringValue.Trim();
                config.InsertDb();
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.User.ElnerenMappingAdded.2", config.ValueName, config.StringValue));
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error($"AddNewElnerenFolderMapping throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is to validate the value of linked studytxt name and file tag
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="selectedConfigValue"></param>
        /// <param name="configModel"></param>
        /// <returns>Boolean</returns>
        public bool ValidateELNERENSetting(Operation oper, string selectedConfigValue, ConfigModel configModel)
        {
            // Returns true for any of these: an empty ValueName; a trimmed StringValue not
            // starting with ${STUDYPATH}, ${MODULE} or ${STUDYID} (case-insensitive); a comma
            // anywhere in StringValue; or a ValueName already used by another entry. Otherwise it
            // returns false, including when the mapping list is empty.
            if (configModel.ValueName.Length < 1)
            {
                return true;
            }

            if (!configModel.StringValue.Trim().ToUpper().StartsWith("${STUDYPATH}") &&
                !configModel.StringValue.Trim().ToUpper().StartsWith("${MODULE}") &&
                !configModel.StringValue.Trim().ToUpper().StartsWith("${STUDYID}"))
            {
                return true;
            }
            else
            {
                if (configModel.StringValue.Trim().ToUpper().IndexOf(",") != -1)
                {
                    return true;
                }
            }

            // On Modify, keeping the selected entry's own ValueName returns false at once.
            // Otherwise any entry with the new ValueName gives true. For example, renaming tag A
            // to B when B exists returns true.
            ConfigCollection configCollection = GetConfig().GetConfigList(_configName) as ConfigCollection;
            foreach (IConfig config1 in configCollection)
            {
                if (oper == Operation.New)
                {
                    if (config1.ValueName == configModel.ValueName)
                    {
                        return true;
                    }
                }
                else if (oper == Operation.Modify)
                {
                    if (selectedConfigValue == configModel.ValueName)
                    {
                        return false;
                    }
                    else
                    {
                        if (config1.ValueName == configModel.ValueName)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This method is to delete a folder mapping
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<bool> DeleteElnerenFolderMapping(string name)
        {
            try
            {
                // The audit entry is written only after DeleteDb completes. A failure there logs,
                // rethrows and leaves no audit entry.
                IConfig config = GetConfig().GetConfig(_configName, name);
                config.DeleteDb();
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.User.ElnerenMappingRemoved.1", config.ValueName));
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error($"AddNewElnerenFolderMapping throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is to get the name of the invalid file tag for a file tag title
        /// </summary>
        /// <param name="fileTagTitle"></param>
        /// <returns></returns>
        public async Task<string> GetInvalidFileTagName(string fileTagTitle)
        {
            try
            {
                return await Task.FromResult(GetElnerenUtility().GetInvalidFileTagObject(fileTagTitle).Name);
            }
            catch (Exception ex)
            {
                Log.Error($"AddNewElnerenFolderMapping throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is to modify a elneren folder mapping
        /// </summary>
        /// <param name="configModel"></param>
        /// <param name="selectedConfigName"></param>
        /// <returns></returns>
        public async Task<bool> ModifyElnerenFolderMapping(ConfigModel configModel, string selectedConfigName)
        {
            try
            {
                IConfig config = GetConfig().GetConfig(_configName, selectedConfigName);
                // The old StringValue is kept so the audit entry shows old and new values. For
                // example, changing "${MODULE}/x" to "${STUDYID}/x" records both.
                string asterix = config.StringValue;
                config.ValueName = configModel.ValueName;
                config.StringValue = configModel.StringValue;
                config.UpdateDb();
                // A change of ValueName alone is saved but not audited.
                if (asterix != config.StringValue)
                {
                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.User.ElnerenMappingModified.3", config.ValueName, asterix, config.StringValue));
                }
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error($"ModifyElnerenFolderMapping throw error: ", ex);
                throw;
            }
        }
    }
}
