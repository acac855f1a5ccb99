/*
 * Widget descriptor exported through MEF as a WidgetItem. It allows one instance only and sets 7
 * default records, 30 maximum, a Top value of 5 and a 3 by 1 size.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Widgets;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.TopApplicationTypesThatTakeLongTime.Title")]
    [ExportMetadata("Description", "Widget.TopApplicationTypesThatTakeLongTime.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class TopApplicationTypesThatTakeLongTime : WidgetItem
    {
        /// <summary>
        /// Same string as WidgetName.TopApplicationTypesThatTakeLongTime; change both together.
        /// </summary>
        public override string Name => "top-application-types-take-long-time";
        public override string Product => "Ectd";
        public override string Authority => "Users";
        public override bool IsVisible => true;
        public override bool IsMultipleWidget => false;
        /// <summary>
        /// DefaultRecords, MaximumRecords, Top and Dimension are not overrides, so code holding
        /// only a WidgetItem reference does not reach them.
        /// </summary>
        public int DefaultRecords => 7;
        public int MaximumRecords => 30;
        /// <summary>
        /// Fixed at 5 for every instance, separate from DefaultRecords (7) and MaximumRecords (30).
        /// </summary>
        public int Top => 5;
        public WidgetDimensionModel Dimension => new WidgetDimensionModel { Cols = 3, Rows = 1 };
        public override string Thumbnail => "top-application-types-take-long-time.png";
        public override AdminPrivileges Privilege => AdminPrivileges.ManageDashboard;
    }
}
