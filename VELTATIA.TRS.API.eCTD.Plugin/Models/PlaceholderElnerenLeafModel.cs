/*
 * One placeholder leaf described entirely as strings: file name, title, file tag, region and site.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class PlaceholderElnerenLeafModel
    {
        public string FileName { get; set; }
        public string Title { get; set; }
        public string FileTag { get; set; }
        public string Region { get; set; }
        public string SiteId { get; set; }
        /// <summary>
        /// A string here, while ElnerenContentViewModel holds IgnoreUnderScores as a bool.
        /// </summary>
        public string IgnoreUnderScores { get; set; }
    }
}
