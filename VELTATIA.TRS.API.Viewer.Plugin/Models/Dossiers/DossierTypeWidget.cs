namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// One slice of the dossier-type widget.
    /// </summary>
    public class DossierTypeWidget
    {
        /// <summary>
        /// Index
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Status name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Total of dossier
        /// </summary>
        public long Total { get; set; }
    }
}
