/*
 * Adds an int Level and a Label that starts as an empty string rather than null.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class RequestMultipleTabsModel : RequestPublicationBrowserModel<PublicationNodeModel>
    {
        public int Level { get; set; }
        public string Label { get; set; } = "";
    }
}
