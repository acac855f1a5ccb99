using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// Exported to MEF as a WidgetItem sized 3x1. Like DossierRegions, it sets no record limits and
    /// leaves Privilege to the base class, so its access rule changes with WidgetItem.
    /// IsMultipleWidget is false. Name and Thumbnail share the stem submission-status.
    /// </summary>
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.SubmissionStatus.Title")]
    [ExportMetadata("Description", "Widget.SubmissionStatus.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class SubmissionStatus : WidgetItem
    {
        #region Public Properties
        /// <summary>
        /// Name of widget
        /// </summary>
        public override string Name => "submission-status";

        /// <summary>
        /// Product
        /// </summary>
        public override string Product => "Ectd";

        /// <summary>
        /// Authority
        /// </summary>
        public override string Authority => "Users";

        /// <summary>
        /// To indicate whether widget is visible or not
        /// </summary>
        public override bool IsVisible => true;

        /// <summary>
        /// To indicate if widget is multiple widget
        /// </summary>
        public override bool IsMultipleWidget => false;

        /// <summary>
        /// Dimension
        /// </summary>
        public WidgetDimensionModel Dimension =>
            new WidgetDimensionModel
            {
                Cols = 3,
                Rows = 1
            };

        /// <summary>
        /// Thumbnail
        /// </summary>
        public override string Thumbnail => "submission-status.png";

        #endregion
    }
}
