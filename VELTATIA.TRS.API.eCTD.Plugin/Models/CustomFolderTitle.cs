namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// One part of a custom-drawn folder title; custom parts carry text taken from node group metadata.
    /// </summary>
    public class CustomFolderTitle
    {
        public string Text { get; set; }
        public bool IsCustom { get; set; }
    }
}
