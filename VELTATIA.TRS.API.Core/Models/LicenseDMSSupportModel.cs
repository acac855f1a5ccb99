/*
 * Names a DMS with a support flag and a description.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class LicenseDMSSupportModel
    {
        public string DMSName { get; set; }
        public bool Supported { get; set; }
        public string Description { get; set; }
    }
}
