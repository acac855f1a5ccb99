using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// Same 3x1 layout, 7/30 record limits and AUTO_JOB_SETUP privilege as JobqueueByRegion; only
    /// Name, the metadata keys and the thumbnail differ. DefaultRecords and MaximumRecords are
    /// plain properties, not overrides, so WidgetItem does not require them. Keep the default of 7
    /// within the maximum of 30.
    /// </summary>
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.DossiersProcessedByRegion.Title")]
    [ExportMetadata("Description", "Widget.DossiersProcessedByRegion.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class DossiersProcessedByRegion : WidgetItem
    {
        #region Public Properties
        /// <summary>
        /// Name of widget
        /// </summary>
        public override string Name => "dossiers-processed-by-region";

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
        /// Default number of records
        /// </summary>
        public int DefaultRecords => 7;

        /// <summary>
        /// Maximum number of records
        /// </summary>
        public int MaximumRecords => 30;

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
        public override string Thumbnail => "dossiers-processed-by-region.png";

        /// <summary>
        /// The privilege required by the current user to add this widget. By default the user needs to be a system admin.
        /// </summary>
        public override AdminPrivileges Privilege => AdminPrivileges.AUTO_JOB_SETUP;
        #endregion
    }
}
