/*
 * Selects one table node and whether Word and PDF output are generated for it.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class GenerateATableModel
    {
        public long tableNodeId { get; set; }

        public bool GenerateWord { get; set; }

        public bool GeneratePdf { get; set; }
    }
}
