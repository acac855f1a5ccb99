namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A DMS attribute of a leaf's file, by its label, with its value as text.
    /// </summary>
    public class FileAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
