/*
 * One general setting with its string value, value name, an upload flag, a sign-in logo name and
 * image data.
 */
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.API.Core.Models
{
    public class GeneralSettingsModel
    {
        public bool IsUpload { get; set; }

        public string StringValue { get; set; }

        public string ValueName { get; set; }

        public string SigninLogoName { get; set; }

        public string ImageBinary { get; set; }

        /// <summary>
        /// ImageBinary is the only property left null here.
        /// </summary>
        public GeneralSettingsModel()
        {
            IsUpload = false;
            StringValue = string.Empty;
            ValueName = string.Empty;
            SigninLogoName = string.Empty;
        }

        /// <summary>
        /// IsUpload is derived rather than copied: it is true exactly when the config's StringValue
        /// is non-empty, so "logo.png" gives true and "" or null gives false. SigninLogoName stays
        /// empty and ImageBinary stays null.
        /// </summary>
        public GeneralSettingsModel Data2Model(IConfig config)
        {
            return new GeneralSettingsModel()
            {
                StringValue = config.StringValue,
                ValueName = config.ValueName,
                IsUpload = !string.IsNullOrEmpty(config.StringValue)
            };
        }
    }
}
