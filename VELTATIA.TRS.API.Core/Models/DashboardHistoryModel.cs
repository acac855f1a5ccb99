/*
 * Names a widget, which is required, and optionally a dashboard.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DashboardHistoryModel
    {
        [Required]
        public string WidgetName { get; set; }

        public string DashboardName { get; set; }
    }
}
