/*
 * Describes one privilege by type name and key, with optional functionality and parameters that
 * PublicationModel never fills.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PrivilegeModel
    {
        public string PrivilegeType { get; set; }
        public string PrivilegeKey { get; set; }
        public string Functionality { get; set; }
        public string[] Parameters { get; set; }

        public PrivilegeModel()
        {
        }
    }
}
