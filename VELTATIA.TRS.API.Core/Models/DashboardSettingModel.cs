/*
 * Dashboard settings request: the current name, which is required, and its public flag, a new name
 * with a new public flag, and a system flag.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DashboardSettingModel
    {
        [Required]
        public string Name { get; set; }
        public bool IsPublic { get; set; }
        public string NewName { get; set; }
        public bool IsPublicNew { get; set; }
        public bool IsSystem { get; set; }
    }
}
