namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// An ICH DTD version offered for a new application or clone.
    /// </summary>
    public class IchViewModel
    {
        public string Ich { get; set; }
        public string IchType { get; set; }
        public string IchVersion { get; set; }
    }
}
