/*
 * Declares the viewer's dossier-by-status widget and exports it through MEF as a WidgetItem. Its
 * Title and Description metadata are dotted keys, and it carries a #Viewer tag. The overrides fix
 * its name, product, required authority, thumbnail, visibility, and that only one instance of it
 * may be placed.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Widgets;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.ViewerDossierByStatus.Title")]
    [ExportMetadata("Description", "Widget.ViewerDossierByStatus.Description")]
    [ExportMetadata("Tag", "#Viewer")]
    public class DossierByStatus : WidgetItem
    {
        public override string Name => "viewer-dossier-by-status";
        public override string Product => "Viewer";
        public override string Authority => "Users";
        public override bool IsVisible => true;
        public override bool IsMultipleWidget => false;
        /// <summary>
        /// Unlike the members around them, Dimension and Colors are not overrides; Dimension builds
        /// a fresh model of 2 columns by 1 row on every read.
        /// </summary>
        public WidgetDimensionModel Dimension => new WidgetDimensionModel { Cols = 2, Rows = 1 };
        public string Colors => "#";
        public override string Thumbnail => "viewer-dossier-by-status.png";
    }
}
