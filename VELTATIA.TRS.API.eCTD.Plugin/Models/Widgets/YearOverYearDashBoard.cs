/*
 * Widget descriptor exported through MEF as a WidgetItem. It allows one instance only, sets a 3 by
 * 1 size, and has no record-count settings.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Widgets;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.YearOverYearDashboard.Title")]
    [ExportMetadata("Description", "Widget.YearOverYearDashboard.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class YearOverYearDashBoard : WidgetItem
    {
        /// <summary>
        /// Same string as WidgetName.YearOverYearDashboard; change both together.
        /// </summary>
        public override string Name => "year-over-year-dashboard";
        public override string Product => "Ectd";
        public override string Authority => "Users";
        public override bool IsVisible => true;
        public override bool IsMultipleWidget => false;
        /// <summary>
        /// Not an override, so code holding only a WidgetItem reference does not reach it; each
        /// read also builds a new object.
        /// </summary>
        public WidgetDimensionModel Dimension => new WidgetDimensionModel { Cols = 3, Rows = 1 };
        public override string Thumbnail => "year-over-year-dashboard.png";
        public override AdminPrivileges Privilege => AdminPrivileges.ManageDashboard;
    }
}
