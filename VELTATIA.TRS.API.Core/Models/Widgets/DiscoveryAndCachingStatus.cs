using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// DiscoveryAndCachingStatus
    /// </summary>
    /// <see cref="VELTATIA.TRS.API.Core.Models.WidgetItem" />
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.ViewerCachingStatus.Title")]
    [ExportMetadata("Description", "Widget.ViewerCachingStatus.Description")]
    [ExportMetadata("Tag", "#Viewer")]
    public class DiscoveryandCachingStatus : WidgetItem
    {
        /// <summary>
        /// Gets the widget name
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            // Widget identifier; the Thumbnail file name uses the same text.
            get { return "viewer-caching-status"; }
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

        /// <summary>
        /// Shows 5 records unless the user picks another count, up to MaximumRecords (14).
        /// </summary>
        public int DefaultRecords
        {
            get
            {
                return 5;
            }
        }

        public int MaximumRecords
        {
            get
            {
                return 14;
            }
        }

        public string Colors
        {
            get
            {
                return "#";
            }
        }

        public WidgetDimensionModel Dimension
        {
            get
            {
                // A new model is built on each read, so a caller changing Cols or Rows does not
                // affect later reads.
                return new WidgetDimensionModel() { Cols = 2, Rows = 1 };
            }
        }

        public override string Thumbnail
        {
            get
            {
                // The thumbnail file name is Name plus ".png".
                return "viewer-caching-status.png";
            }
        }
    }
}
