/*
 * Adds a Levels string and a flag for including all child levels to the publication browser
 * request.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class RequestTabsForDocumentsModel : RequestPublicationBrowserModel<PublicationNodeModel>
    {
        public string Levels { get; set; }
        public bool IsIncludeAllChildLevels { get; set; }
    }
}
