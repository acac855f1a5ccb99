/*
 * Pairs a core identifier string with a message string in one plain data object.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class ACK3RequestModel
    {
        public string CoreId { get; set; }
        public string Message { get; set; }
    }
}
