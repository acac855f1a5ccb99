
/*
 * Adds an int Level and a Color string to the publication browser request for a
 * PublicationNodeModel.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class RequestMultiSlipSheetModel: RequestPublicationBrowserModel<PublicationNodeModel>
    {
        public int Level { get; set; }
        public string Color { get; set; }

    }
}
