namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A report permission of a user or group: the report's key and name, and whether it is
    /// granted.
    /// </summary>
    public class ReportModel
    {
        public string Key { get; set; }
        public string ReportName { get; set; }
        public bool Checked { get; set; }
    }
}
