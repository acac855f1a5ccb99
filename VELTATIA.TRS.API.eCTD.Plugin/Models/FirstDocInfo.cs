namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The FirstDoc regulatory data a submission is linked to: docbase, product and application.
    /// </summary>
    public class FirstDocInfo
    {
        public string DocbaseName { get; set; }
        public string ProductCode { get; set; }
        public string ApplicationNumberCode { get; set; }
    }
}
