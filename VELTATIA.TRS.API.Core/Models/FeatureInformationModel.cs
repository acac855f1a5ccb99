/*
 * A named feature with an enabled flag and a description.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class FeatureInformationModel
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public string Description { get; set; }
    }
}
