namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A named configuration value, as the ELNEREN folder mapping edits separators and mappings.
    /// </summary>
    public class ConfigModel
    {
        public string ValueName { get; set; }
        public string StringValue { get; set; }
    }
}
