namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A job of the top application types widget with the application type (a regional metadata value) of its application.
    /// </summary>
    public class TopApplicationTypeDbModel
    {
        public long ApplicationKey { get; set; }
        public int JobType { get; set; }
        public int TotalSecond { get; set; }
        public string ProductName { get; set; }
        public string Region { get; set; }
        public string RegionVersion { get; set; }
        public string MetaDataName { get; set; }
        public string MetaDataValue { get; set; }
        public string DescriptiveMetaData { get; set; }
    }
}
