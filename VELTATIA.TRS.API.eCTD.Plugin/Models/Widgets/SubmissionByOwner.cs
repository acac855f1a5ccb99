/*
 * Widget descriptor exported through MEF as a WidgetItem for a submission-by-owner view. It allows
 * one instance only, with 5 default and 10 maximum records and a 2 by 1 size.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Widgets;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.SubmissionByOwner.Title")]
    [ExportMetadata("Description", "Widget.SubmissionByOwner.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class SubmissionByOwner : WidgetItem
    {
        /// <summary>
        /// Same string as WidgetName.SubmissionByOwner; change both together.
        /// </summary>
        public override string Name => "submission-by-owner";
        public override string Product => "Ectd";
        public override string Authority => "Users";
        public override bool IsVisible => true;
        public override bool IsMultipleWidget => false;
        /// <summary>
        /// DefaultRecords, MaximumRecords and Dimension are not overrides, so code holding only a
        /// WidgetItem reference does not reach them.
        /// </summary>
        public int DefaultRecords => 5;
        public int MaximumRecords => 10;
        
        /// <summary>
        /// Each read builds a new object.
        /// </summary>
        public WidgetDimensionModel Dimension => new WidgetDimensionModel { Cols = 2, Rows = 1 };
        public override string Thumbnail => "submission-by-owner.png";
        public override AdminPrivileges Privilege => AdminPrivileges.ManageDashboard;
    }
}
