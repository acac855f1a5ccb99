namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// One managed metadata name as listed in MetadataManagement.xml (root element
    /// "Metadata-Management"): its name, its former type and its description.
    /// </summary>
    public class MetadataManagementModel
    {
        public string Name { get; set; }
        public string OldType { get; set; }
        public string Description { get; set; }
    }
}
