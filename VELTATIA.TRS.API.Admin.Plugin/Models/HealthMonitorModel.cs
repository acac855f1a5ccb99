using System;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A monitored instance: its name and alias, type, last report (in the user's time zone),
    /// whether it still reports, and its reported data as JSON.
    /// </summary>
    public class HealthMonitorModel
    {
        public long ID { get; set; }
        public string InstanceName { get; set; }
        public string Alias { get; set; }
        public int Type { get; set; }
        public DateTime LastModified { get; set; }
        public bool IsRunning { get; set; }
        public string DataJson { get; set; }
    }
}
