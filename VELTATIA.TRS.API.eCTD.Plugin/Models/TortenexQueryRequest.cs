/*
 * Request that carries an endpoint, a volume name and an application name as plain strings.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class TortenexQueryRequest
    {
        public string EndPoint { get; set; }
        public string VolumeName { get; set; }
        public string ApplicationName { get; set; }
    }
}
