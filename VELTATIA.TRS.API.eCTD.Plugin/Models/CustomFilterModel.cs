namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A saved custom filter of the eCTD tree: its templates, owner and visibility.
    /// </summary>
    public class CustomFilterModel
    {
        public long CustomFilterKey { get; set; }
        public string CustomFilterName { get; set; }
        public long IchTemplateKey { get; set; }
        public long RegionalTemplateKey { get; set; }
        public long UserKey { get; set; }
        public bool IsPublic { get; set; }
        public bool IsCurrentUserCanAccess { get; set; }
    }
}
