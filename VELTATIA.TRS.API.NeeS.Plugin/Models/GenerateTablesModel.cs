/*
 * Table generation request: user, publication, prompt flag, global Word and PDF switches and
 * per-node choices.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class GenerateTablesModel
    {
        public string UserName { get; set; }

        public long PublicationId { get; set; }

        public bool Prompt { get; set; }

        public bool GenerateWordTable { get; set; }

        public bool GeneratePdfTable { get; set; }

        public GenerateATableModel[] NodesToGenerate { get; set; }
    }
}
