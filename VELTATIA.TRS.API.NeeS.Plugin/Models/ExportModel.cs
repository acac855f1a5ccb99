/*
 * Request data for exporting a publication to a path, with export options, a Partial flag and
 * selected node IDs.
 */
using VELTATIA.TRS.Pub.Main.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class ExportModel
    {
        public string Path { get; set; }
        public bool Partial { get; set; }
        public OptionsType Options { get; set; }
        public long[] SelectedNodes { get; set; }
        public string SecurityKey { get; set; }

        public long PubId { get; set; }

        public string PubName { get; set; }
    }
}
