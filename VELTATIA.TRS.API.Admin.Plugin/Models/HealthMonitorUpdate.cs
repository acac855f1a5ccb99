namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Request body for renaming a monitored instance.
    /// </summary>
    public class HealthMonitorUpdate
    {
        public string Alias { get; set; }
    }
}
