/*
 * Describes one leaf chosen for compilation and held in JobQueue.SelectedLeafCompile: an int id,
 * sequence text, href and leaf type.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class LeafCompileView
    {
        public int ID { get; set; }
        public string Sequence { get; set; }
        public string Href { get; set; }
        public string LeafType { get; set; }
    }
}
