namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A DMS full name split into its driver, volume and path; IsValidPath is false when it could not be split.
    /// </summary>
    public class SplitFullNameModel
    {
        public string Driver { get; set; }
        public string Volume { get; set; }
        public string Path { get; set; }
        public bool IsValidPath { get; set; }
    }
}
