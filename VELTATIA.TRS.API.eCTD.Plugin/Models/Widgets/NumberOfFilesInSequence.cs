/*
 * Widget descriptor exported through MEF as a WidgetItem. Its metadata supplies title, description
 * and tag keys. It fixes name, product, authority, thumbnail and privilege, allows more than one
 * instance, and sets a 2 by 1 size.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Widgets;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.NumberOfFilesInSequence.Title")]
    [ExportMetadata("Description", "Widget.NumberOfFilesInSequence.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class NumberOfFilesInSequence : WidgetItem
    {
        /// <summary>
        /// This name has no matching constant in WidgetName.
        /// </summary>
        public override string Name => "number-of-files-in-sequence";
        public override string Product => "Ectd";
        public override string Authority => "Users";
        public override bool IsVisible => true;
        public override bool IsMultipleWidget => true;
        /// <summary>
        /// DefaultRecords, Colors and Dimension are not overrides, so code holding only a
        /// WidgetItem reference does not reach these values.
        /// </summary>
        public int DefaultRecords => 7;
        public string Colors => "#";
        /// <summary>
        /// Each read returns a new object, so changes made to one result are not kept.
        /// </summary>
        public WidgetDimensionModel Dimension => new WidgetDimensionModel { Cols = 2, Rows = 1 };
        public override string Thumbnail => "number-of-files-in-sequence.png";
        public override AdminPrivileges Privilege => AdminPrivileges.ManageDashboard;
    }
}
