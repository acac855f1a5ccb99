/*
 * Saves the custom sign-in logo and the re-branding data as general settings, on top of the core
 * general settings logic. SaveGeneralSettings routes each incoming setting by ValueName. A logo
 * upload is first checked and named by UploadLogo. Both kinds are then cut into fixed-size pieces
 * by Split and written as numbered values under a registry key, with an audit trail entry for each
 * change. The allowed logo file types and the size limit come from app settings read once in the
 * constructor, and GetConfigCustomLogo also reports them. After saving, the settings are reloaded
 * and the result replaces the cached copy.
 */
using System.Configuration;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Runtime.InteropServices.JavaScript;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using Microsoft.AspNetCore.Hosting;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.DB.Interface.Tables;
using Unity;
using VELTATIA.TRS.API.Admin.Plugin.Resources;
using Microsoft.Extensions.Configuration;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.WCF.DB.Objects;
using Microsoft.Extensions.Configuration.Json;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Has the same name as the core class it derives from; the core type is still resolved on its
    /// own through GeneralSettingsFunc to load settings and re-branding data.
    /// </summary>
    public class GeneralSettingsBusiness : VELTATIA.TRS.API.Core.Business.GeneralSettingsBusiness
    {
        /// <summary>
        /// These are the ValueName values that SaveGeneralSettings switches on;
        /// CUSTOMREBRANDINGDATA is also the registry key name and the name of the value that holds
        /// the chunk count.
        /// </summary>
        private const string CUSTOMSIGNINLOGO = "Custom Signin Logo";
        private const string CUSTOMREBRANDINGDATA = "Re-Branding Data";
        private const string CUSTOMREBRANDINGDATABINARY = "Re-Branding Data Binary";
        /// <summary>
        /// Separator inside the stored logo info value, which has the form name:LogoName:count, for
        /// example "abc.png:LogoName:3" for a logo stored in three chunks.
        /// </summary>
        private const string LOGONAME = ":LogoName:";
        /// <summary>
        /// Prefix of the numbered chunk values, which are written as Logo Binary0, Logo Binary1 and
        /// so on.
        /// </summary>
        private const string LOGOBINARY = "Logo Binary";
        private const string LOGOINFO = "Logo Info";
        private readonly IConfiguration _configuration;
        private readonly IStringLocalizer _localizer;
        [Dependency]
        public Func<VELTATIA.TRS.Common.Configuration.Interface.IConfig> GetConfigInstance { get; set; }
        /// <summary>
        /// These hold the raw app setting text: a semicolon-separated list of allowed extensions
        /// and a size limit in megabytes. Either one is null when its key is absent.
        /// </summary>
        private string FileTypeConfig { get; set; }
        private string FileSizeConfig { get; set; }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Resolves the helper through the injected factory on first access and caches it; returns
        /// null while no factory has been injected.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Factory for the core settings logic. It is used to reload settings after a save and to
        /// read the current re-branding data for the audit trail.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.API.Core.Business.GeneralSettingsBusiness> GeneralSettingsFunc { get; set; }

        /// <summary>
        /// The localizer is bound to AdminPluginResource, so validation messages come from that
        /// resource set. The logo limits are read only here, so a changed setting takes effect only
        /// in a new instance.
        /// </summary>
        public GeneralSettingsBusiness(IConfiguration configuration, IStringLocalizerFactory factory)
        {
            _configuration = configuration;
            var type = typeof(AdminPluginResource);
            _localizer = factory.Create(type);
            this.FileTypeConfig = ConfigurationManager.AppSettings["CustomLogoFileTypeAllow"];
            this.FileSizeConfig = ConfigurationManager.AppSettings["CustomLogoFileSizeAllow"];
        }

        /// <summary>
        /// Returns the settings reloaded after the save. If reloading yields null, it returns only
        /// the logo and re-branding entries that were processed.
        /// </summary>
        public async Task<List<VELTATIA.TRS.API.Core.Models.GeneralSettingsModel>> SaveGeneralSettings(List<VELTATIA.TRS.API.Core.Models.GeneralSettingsModel> generalSettings)
        {
            var settings = new List<VELTATIA.TRS.API.Core.Models.GeneralSettingsModel>();
            var cacheManager = GetCacheFactory().GetCacheManager(string.Empty, typeof(VELTATIA.TRS.API.Core.Business.GeneralSettingsBusiness).FullName);
            var newSetting = new VELTATIA.TRS.API.Core.Models.GeneralSettingsModel();
            // Upload entries with an empty value are skipped, so an empty upload changes nothing.
            // Non-upload entries always pass, and a non-upload logo or re-branding entry clears
            // the stored value. Settings with any other ValueName are ignored.
            foreach (var setting in generalSettings.Where(a => !a.IsUpload || !String.IsNullOrEmpty(a.StringValue)))
            {
                switch (setting.ValueName)
                {
                    case CUSTOMSIGNINLOGO:
                        // Only an upload goes through validation and naming. UploadLogo throws on
                        // a bad type or size, which ends the loop before anything for this entry
                        // is written.
                        newSetting = setting.IsUpload ? await UploadLogo(setting) : setting;
                        SaveConfigGeneralSettings(newSetting);
                        settings.Add(newSetting);
                        break;
                    case CUSTOMREBRANDINGDATA:
                        SaveReBrandingData(setting);
                        // After the data is stored, the entry is marked as not an upload in the
                        // returned list.
                        setting.IsUpload = false;
                        setting.ValueName = CUSTOMREBRANDINGDATA;
                        settings.Add(setting);
                        break;
                }
            }
            // Reloading after the writes makes the cache and the returned list show what is now
            // stored, not just what was in the request.
            var settingList = await GeneralSettingsFunc().LoadGeneralSettings();
            cacheManager.AddOrUpdate(ConfigName, settingList != null ? settingList.ToList() : settings);

            return settingList != null ? settingList.ToList() : settings;
        }

        /// <summary>
        /// A missing type list gives an empty array, and a missing or non-numeric size gives 0.
        /// </summary>
        public CustomLogoConfigModel GetConfigCustomLogo()
        {
            var fileTypeArr = new string[0];
            if (!string.IsNullOrEmpty(FileTypeConfig))
            {
                fileTypeArr = FileTypeConfig.Split(';');
            }

            int fileSize = 0;
            if (!string.IsNullOrEmpty(FileSizeConfig) && !Int32.TryParse(FileSizeConfig, out fileSize))
            {
                fileSize = 0;
            }

            return new CustomLogoConfigModel
            {
                FileTypes = fileTypeArr,
                FileSize = fileSize
            };
        }

        /// <summary>
        /// Expects a data URI such as data:image/png;base64,AAAA. For that input the extension is
        /// png, taken from between the first '/' and the first ';'.
        /// </summary>
        public async Task<VELTATIA.TRS.API.Core.Models.GeneralSettingsModel> UploadLogo(VELTATIA.TRS.API.Core.Models.GeneralSettingsModel generalSetting)
        {
            var base64String = generalSetting.StringValue;
            var indexOf = base64String.IndexOf(";base64,");
            // The size limit applies to the decoded bytes, not to the longer base64 text.
            var imgDataBase64 = Convert.FromBase64String(base64String.Substring(indexOf + ";base64,".Length));
            var fileExtension = generalSetting.StringValue.Split(';')[0].Split('/')[1];

            //Validation
            if (!IsImageFormatValid(fileExtension, this.FileTypeConfig))
            {
                // A wrong type and a file that is too large get the same localized message.
                throw new CustomException(_localizer["AdminPlugin.InvalidImage"].Value);
            }
            if (!IsFileSizeValid(imgDataBase64.Length, this.FileSizeConfig))
            {
                throw new CustomException(_localizer["AdminPlugin.InvalidImage"].Value);
            }

            // Each upload gets a fresh name, a GUID plus the extension. StringValue still holds
            // the full data URI, and that is what SaveConfigGeneralSettings stores in chunks.
            generalSetting.SigninLogoName = Guid.NewGuid().ToString() + "." + fileExtension;

            return generalSetting;
        }

        /// <summary>
        /// Deletes the named file from wwwroot/assets/uploads under the current directory and
        /// returns a copy of the setting with an empty value.
        /// </summary>
        public VELTATIA.TRS.API.Core.Models.GeneralSettingsModel RemoveLogo(VELTATIA.TRS.API.Core.Models.GeneralSettingsModel generalSetting)
        {
            string dir = Path.Combine("assets", "uploads");
            string uploadFolder = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", dir));
            // GetFullPath resolves any .. segments in the supplied name, so the prefix check below
            // compares the real target path with the upload folder.
            string removeFile = Path.GetFullPath(Path.Combine(uploadFolder, generalSetting.StringValue));
            // The trailing separator keeps a sibling folder such as uploads2 from matching the
            // uploads prefix.
            string uploadFolderPrefix = uploadFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? uploadFolder
                : uploadFolder + Path.DirectorySeparatorChar;

            // The file is deleted only when its resolved path lies inside the upload folder and
            // the file exists. Otherwise nothing is deleted, and the cleared setting is still
            // returned.
            if (removeFile.StartsWith(uploadFolderPrefix, StringComparison.OrdinalIgnoreCase) && File.Exists(removeFile))
            {
                File.Delete(removeFile);
            }

            return new VELTATIA.TRS.API.Core.Models.GeneralSettingsModel
            {
                IsUpload = generalSetting.IsUpload,
                StringValue = String.Empty,
                ValueName = generalSetting.ValueName
            };
        }

        /// <summary>
        /// Stores the logo as chunks under Common\ConfigName in the registry from the factory,
        /// creating either key when absent, and writes an audit entry naming the old and new logo.
        /// </summary>
        private void SaveConfigGeneralSettings(VELTATIA.TRS.API.Core.Models.GeneralSettingsModel generalSettings)
        {
            var registry = GetRegistryFactory().CreateRegistry("UserLogonFactoryKey");
            var common = registry.System.OpenSubKey("Common");
            if (common == null)
            {
                common = registry.System.CreateSubKey("Common");
            }
            var velvovo = common.OpenSubKey(ConfigName);
            if (velvovo == null)
            {
                velvovo = common.CreateSubKey(ConfigName);
            }

            //get old value
            var oldValue = (velvovo.GetValue(LOGOINFO))?.ToString() ?? "";
            // The previous logo name comes from the stored info value, for example abc.png from
            // abc.png:LogoName:3. It stays empty when nothing was stored.
            string oldSigninLogoName = string.Empty;
            if (!string.IsNullOrEmpty(oldValue))
            {
                oldSigninLogoName = oldValue.Split(LOGONAME)[0];
                int oldTotal = int.Parse(oldValue.Split(LOGONAME)[1]);
            }

            if (generalSettings.IsUpload)
            {
                // get Chunk Size
                int.TryParse(ConfigurationManager.AppSettings["LogoChunkSize"], out var size);
                // A missing, non-numeric, zero or negative LogoChunkSize falls back to 1000
                // characters per chunk.
                var chunkSize = size > 0 ? size : 1000;

                // For example, a 2500-character data URI with the default size gives three chunks
                // of 1000, 1000 and 500 characters.
                var chunkValues = Split(generalSettings.StringValue, chunkSize);

                Int32 index = 0;

                if (chunkValues.Any())
                {
                    // All values are cleared first, so extra chunks from a longer earlier logo do
                    // not stay beyond the new count.
                    velvovo.DeleteAllValues();
                    // A reader needs the count written here to know how many numbered chunk values
                    // to join.
                    velvovo.SetValue(LOGOINFO, $"{generalSettings.SigninLogoName}{LOGONAME}{chunkValues.Count()}");
                    foreach (var value in chunkValues)
                    {
                        velvovo.SetValue(LOGOBINARY + index.ToString(), value);
                        index++;
                    }

                    // The registry is saved only when chunks were written.
                    registry.Save();
                }

                // The audit entry records the old name, or None when there was no earlier logo,
                // together with the new name.
                if (oldSigninLogoName != String.Empty)
                {
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
                                                                  (int)SubjectType.ConfigureSetting,
                                                                  "AuditTrail.Configuration.Modified.4",
                                                                  ConfigName, generalSettings.SigninLogoName, oldSigninLogoName, generalSettings.SigninLogoName));
                }
                else
                {
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
                                                                  (int)SubjectType.ConfigureSetting,
                                                                  "AuditTrail.Configuration.Modified.4",
                                                                  ConfigName, generalSettings.SigninLogoName, "None", generalSettings.SigninLogoName));
                }

            }
            else
            {
                // A non-upload entry clears the logo by removing every value under the key. The
                // removal is audited with the previous name, which is empty when none was stored.
                velvovo.DeleteAllValues();
                registry.Save();
                GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
                                                               (int)SubjectType.ConfigureSetting,
                                                               "AuditTrail.Configuration.Removed.2",
                                                               ConfigName, oldSigninLogoName));
            }
        }

        /// <summary>
        /// Uses the same chunked storage as the logo, under Common\Re-Branding Data. The value
        /// named Re-Branding Data holds the chunk count, and Re-Branding Data Binary0, 1 and so on
        /// hold the text. Unlike the logo, the previous value for the audit trail is read through
        /// the core settings logic, not from the registry.
        /// </summary>
        private void SaveReBrandingData(VELTATIA.TRS.API.Core.Models.GeneralSettingsModel generalSettings)
        {
            var registry = GetRegistryFactory().CreateRegistry("UserLogonFactoryKey");
            var common = registry.System.OpenSubKey("Common");
            if (common == null)
            {
                common = registry.System.CreateSubKey("Common");
            }
            var velvovo = common.OpenSubKey(CUSTOMREBRANDINGDATA);
            if (velvovo == null)
            {
                velvovo = common.CreateSubKey(CUSTOMREBRANDINGDATA);
            }

            //get old value
            var oldValue = (velvovo.GetValue(CUSTOMREBRANDINGDATA))?.ToString() ?? "";
            // A null anywhere in the chain gives an empty string, which the audit below records as
            // None.
            var oldReBrandingData = GeneralSettingsFunc()?.GetReBrandingData()?.StringValue ?? string.Empty;
            if (!string.IsNullOrEmpty(oldValue))
            {
                int oldTotal = int.Parse(oldValue);
            }

            if (generalSettings.IsUpload)
            {
                // get Chunk Size
                int.TryParse(ConfigurationManager.AppSettings["LogoChunkSize"], out var size);
                var chunkSize = size > 0 ? size : 1000;

                var chunkValues = Split(generalSettings.StringValue, chunkSize);

                Int32 index = 0;

                if (chunkValues.Any())
                {
                    velvovo.DeleteAllValues();
                    velvovo.SetValue(CUSTOMREBRANDINGDATA, $"{chunkValues.Count()}");
                    foreach (var value in chunkValues)
                    {
                        velvovo.SetValue(CUSTOMREBRANDINGDATABINARY + index.ToString(), value);
                        index++;
                    }

                    registry.Save();
                }

                if (oldReBrandingData != String.Empty)
                {
                    // Audit entries here carry the full submitted text as the new value.
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
                                                                  (int)SubjectType.ConfigureSetting,
                                                                  "AuditTrail.Configuration.Modified.4",
                                                                  generalSettings.ValueName, generalSettings.StringValue, oldReBrandingData, generalSettings.StringValue));
                }
                else
                {
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
                                                                  (int)SubjectType.ConfigureSetting,
                                                                  "AuditTrail.Configuration.Modified.4",
                                                                  generalSettings.ValueName, generalSettings.StringValue, "None", generalSettings.StringValue));
                }
            }
            else
            {
                // Clearing removes the count and every chunk.
                velvovo.DeleteAllValues();
                registry.Save();
                GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
                                                               (int)SubjectType.ConfigureSetting,
                                                               "AuditTrail.Configuration.Removed.2",
                                                               generalSettings.ValueName, oldReBrandingData));
            }
        }

        /// <summary>
        /// Compares the extension with each ';'-separated entry, ignoring case. Entries are not
        /// trimmed, so "png; jpg" does not accept jpg. An empty or missing list rejects every
        /// extension.
        /// </summary>
        private bool IsImageFormatValid(string fileExtension, string fileTypeConfig)
        {
            var fileTypeArr = new string[0];
            if (!string.IsNullOrEmpty(fileTypeConfig))
            {
                fileTypeArr = fileTypeConfig.Split(';');
            }

            foreach (var item in fileTypeArr)
            {
                //ignore case
                if (fileExtension.Equals(item, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The setting is in megabytes: with "2" the limit is 2 * 1024 * 1024 = 2097152 bytes, and
        /// a file of exactly that size passes. A missing or non-numeric setting rejects every file.
        /// </summary>
        private bool IsFileSizeValid(int fileSize, string fileSizeConfig)
        {
            if (!string.IsNullOrEmpty(fileSizeConfig))
            {
                int mbSize = 0;
                if (!Int32.TryParse(fileSizeConfig, out mbSize))
                {
                    return false;
                }
                // Convert the size to bytes
                return fileSize <= mbSize * 1024 * 1024;
            }
            return false;
        }

        /// <summary>
        /// Cuts the string into consecutive pieces of chunkSize characters, with the last piece
        /// holding the rest. An empty string gives an empty sequence, and a chunkSize of zero makes
        /// the decimal division throw.
        /// </summary>
        public IEnumerable<string> Split(string str, int chunkSize)
        {
            // Rounding up adds a chunk for any remainder, for example 7 / 3 = 2.33 becomes 3.
            var size = (int)Math.Ceiling((decimal)str.Length / (decimal)chunkSize);
            var splitStr = new string[size];

            for (int i = 0; i < size; i++)
            {
                var index = i * chunkSize;
                // Only the final chunk can be shorter: for 7 characters and size 3, index 6 takes
                // min(3, 1) = 1 character.
                var length = Math.Min(chunkSize, str.Length - index);
                splitStr[i] = str.Substring(index, length);
            }

            return splitStr;
        }
    }
}
