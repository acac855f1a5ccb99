/*
 * A dashboard name with public and system flags for an update.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DashboardUpdateModel
    {
        public string Name { get; set; }
        public bool IsPublic { get; set; }
        public bool IsSystem { get; set; }
    }
}
