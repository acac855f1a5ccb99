namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    /// <summary>
    /// Admin-side model of a non-eCTD dossier subtype. It carries the subtype entity's fields and,
    /// on update, whether the dossiers already matched to the subtype are deleted with the change.
    /// </summary>
    public class Subtype
    {
        public int Key { get; set; }

        public string Type { get; set; }

        public string Criteria { get; set; }

        public int DNPLevel { get; set; }

        public bool IsAutoMatch { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Delete the dossiers related to the subtype when it is updated
        /// </summary>
        public bool DeleteDossiersRelatedToSubType { get; set; }
    }
}
