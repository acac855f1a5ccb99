namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Outcome of checking or importing an ELNEREN placeholder template: whether it may be
    /// imported, the placeholder it describes and the message to show.
    /// </summary>
    public class ImportPlaceholderElnerenTemplateResult
    {
        public bool AllowImport { get; set; }
        public bool ValidPlaceHolderXml { get; set; }
        public bool CheckNodeExtension { get; set; }
        public bool ImportSuccess { get; set; }
        public string Message { get; set; }
        public PlaceholderElnerenModel PlaceholderElneren { get; set; }

        /// <summary>
        /// Import is allowed until a check says otherwise; the placeholder is filled in by the
        /// template check.
        /// </summary>
        public ImportPlaceholderElnerenTemplateResult()
        {
            AllowImport = true;
            PlaceholderElneren = new PlaceholderElnerenModel();
        }
    }
}
