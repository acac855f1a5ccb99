/*
 * Maps a template node ID to an alternate title, with a category and an integer IsSystem flag.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class EctdAlternatetitle
    {
        public long AlternateTitleKey { get; set; }
        public string TemplateNodeId { get; set; }
        public string AlternateTitle { get; set; }
        public string Category { get; set; }
        public int IsSystem { get; set; }
    }
}
