using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// One password rule of the "Password" configuration: its name (ValueName), its value
    /// (StringValue) and whether the rule is on. A numeric rule stored as "0" is off, as is a flag
    /// rule stored as anything but "1".
    /// </summary>
    public class PasswordSettingModel
    {
        public string ValueName { get; set; }
        public string StringValue { get; set; }
        public bool Checked { get; set; }

        public PasswordSettingModel Data2Model(IConfig config)
        {
            return new PasswordSettingModel
            {
                ValueName = config.ValueName,
                StringValue = config.StringValue,
                Checked = !string.IsNullOrEmpty(config.StringValue) && config.StringValue != "0"
            };
        }
    }
}
