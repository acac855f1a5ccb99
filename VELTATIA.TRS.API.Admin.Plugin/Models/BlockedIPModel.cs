using System;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// An IP address blocked after failed logins, and when it was blocked.
    /// </summary>
    public class BlockedIPModel
    {
        public string IpAddress { get; set; }
        public DateTime BlockedDate { get; set; }
        public string Status { get; set; }
    }
}
