/*
 * Flat record for one application: its job type number, a metadata name and value pair, region and
 * region version, descriptive text, product name and a whole-seconds total, with no logic or
 * checks.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ApplicationDBModel
    {
        public long ApplicationKey { get; set; }
        public int JobType { get; set; }
        public string MetaDataName { get; set; }
        public string MetaDataValue { get; set; }
        public string Region { get; set; }
        public string RegionVersion { get; set; }
        public string DescriptiveMetaData { get; set; }
        public string ProductName { get; set; }
        public int TotalSecond { get; set; }
    }
}
