namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A key and its value: a domain protocol setting, or an import result (the user or group name
    /// and its message).
    /// </summary>
    public class DomainConfigModel
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public DomainConfigModel Data2Model(string key, string value)
        {
            return new DomainConfigModel { Key = key, Value = value };
        }
    }
}
