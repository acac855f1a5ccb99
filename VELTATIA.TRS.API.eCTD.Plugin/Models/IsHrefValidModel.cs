/*
 * Input for checking hyperlink text, with a flag that switches the naming check on.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class IsHrefValidModel
    {
        
        public string TxtHyperlink { get; set; }
        public bool EnableNamingCheck { get; set; }
    }
}
