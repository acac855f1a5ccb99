/*
 * Holds outline tree settings: collapse on search, an expand-all node limit, and download and PDF
 * viewer switches.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    public class OutlineTreeConfigModel
    {
        public bool CollapseOnSearch { get; set; }
        public int LimitNodeExpandAll { get; set; }
        public bool IsnableDownload { get; set; }
        public bool EnablePDFViewer { get; set; }
    }
}
