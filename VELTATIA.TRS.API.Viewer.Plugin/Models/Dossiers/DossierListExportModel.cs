/*
 * Flat row for a dossier list export. Every column, Sequence included, is a string, so values
 * arrive already formatted for output.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class DossierListExportModel
    {
        public string DossierName { get; set; }
        public string Region { get; set; }
        public string Sequence { get; set; }
        public string RepositoryName { get; set; }
        public string Status { get; set; }
        public string DossierURL { get; set; }
        public string DossierType { get; set; }
    }
}
