/*
 * Maps a template node ID to an element name, with a DTD type and version and an optional module
 * number.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class EctdTemplatemapping
    {
        public long TemplateMappingKey { get; set; }
        public string TemplateNodeId { get; set; }
        public string ElementName { get; set; }
        public string DtdType { get; set; }
        public string DtdVersion { get; set; }
        public long? Module { get; set; }
    }
}
