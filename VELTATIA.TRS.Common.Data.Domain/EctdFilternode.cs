/*
 * Links a filter key to one template node ID, and either may be null.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class EctdFilternode
    {
        public long? FilterKey { get; set; }
        public string TemplateNodeId { get; set; }
    }
}
