namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// Copies the widgets of OldDashboard into NewDashboard.
    /// </summary>
    public class UpdateDashboardModel
    {
        public DashboardTabSettingModel OldDashboard { get; set; }
        public DashboardTabSettingModel NewDashboard { get; set; }
    }
}
