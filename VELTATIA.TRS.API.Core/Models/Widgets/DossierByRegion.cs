using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// Exported as WidgetItem with Title, Description and Tag metadata; the Title and Description
    /// values are resource keys.
    /// </summary>
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.ViewerRegionTypeDossier.Title")]
    [ExportMetadata("Description", "Widget.ViewerRegionTypeDossier.Description")]
    [ExportMetadata("Tag", "#Viewer")]
    public class DossierByRegion : WidgetItem
    {
        /// <summary>
        /// Gets the widget name
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            // Widget identifier; the Thumbnail file name uses the same text.
            get { return "viewer-region-type-dossier"; }
        }

        /// <summary> 
        /// Gets the widget product
        /// </summary>
        /// <value>The product.</value>
        public override string Product
        {
            get { return "Viewer"; }
        }

        /// <summary>
        /// Gets the widget authority. It is used to control the widget access based on Report TRS-> Users -> Roles
        /// </summary>
        /// <value>The authority.</value>
        public override string Authority
        {
            get { return "Users"; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public override bool IsVisible { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether this instance is Multilple widget.
        /// </summary>
        /// <value><c>true</c> if this instance is Multiple widget; otherwise, <c>false</c>.</value>
        public override bool IsMultipleWidget
        {
            // A single instance of this widget is allowed.
            get { return false; }
        }

        public WidgetDimensionModel Dimension
        {
            get
            {
                // Twice as wide as the other Viewer widgets: 4 columns against 2. A new model is
                // built on each read.
                return new WidgetDimensionModel() { Cols = 4, Rows = 1 };
            }
        }

        public string Colors
        {
            get
            {
                return "#";
            }
        }

        public override string Thumbnail
        {
            get
            {
                // The thumbnail file name is Name plus ".png".
                return "viewer-region-type-dossier.png";
            }
        }

    }
}
