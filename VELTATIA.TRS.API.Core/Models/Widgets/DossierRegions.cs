using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// Exported to MEF as a WidgetItem with key metadata. Unlike most widgets here, it declares no
    /// record counts and keeps the base class's Privilege, so who may add it follows that default.
    /// IsMultipleWidget is false. Dimension builds a fresh 2x1 model on every read.
    /// </summary>
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.DossierRegions.Title")]
    [ExportMetadata("Description", "Widget.DossierRegions.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class DossierRegions : WidgetItem
    {
        #region Public Properties
        /// <summary>
        /// Name of widget
        /// </summary>
        public override string Name => "dossier-regions";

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
                Cols = 2,
                Rows = 1
            };

        /// <summary>
        /// Thumbnail
        /// </summary>
        public override string Thumbnail => "dossier-regions.png";
        #endregion
    }
}
