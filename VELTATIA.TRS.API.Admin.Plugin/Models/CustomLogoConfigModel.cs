namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// What a custom logo may be: the allowed file types and the largest file size (0 when not set).
    /// </summary>
    public class CustomLogoConfigModel
    {
        public string[] FileTypes { get; set; }
        public int FileSize { get; set; }
    }
}
