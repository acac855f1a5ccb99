/*
 * Returns a status flag and a message together with an untyped Data payload and a separate untyped
 * ExportData payload.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class AdvanceSearchReponseModel
    {
        public bool Status { get; set; }
        public object Data { get; set; }
        public string Message { get; set; }
        public object ExportData { get; set; }
    }
}
