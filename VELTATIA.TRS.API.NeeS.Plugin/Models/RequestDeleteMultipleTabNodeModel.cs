/*
 * Adds a string Level to the publication browser request for a PublicationNodeModel.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class RequestDeleteMultipleTabNodeModel : RequestPublicationBrowserModel<PublicationNodeModel>
    {
        public string Level { get; set; }
    }
}
