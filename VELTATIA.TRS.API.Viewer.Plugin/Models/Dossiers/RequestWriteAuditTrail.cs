using System.ComponentModel;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Data written to the audit trail when a dossier is exported.
    /// </summary>
    public class RequestWriteAuditTrail
    {
        /// <summary>
        /// Leaf name
        /// </summary>
        [DefaultValue("")]
        public string ElementName { get; set; }
        /// <summary>
        /// Dossier being exported.
        /// </summary>
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        /// <summary>
        /// Defaults to an empty string.
        /// </summary>
        [DefaultValue("")]
        public string View { get; set; }
        /// <summary>
        /// Sequence exported, as text.
        /// </summary>
        public string Sequence { get; set; }
        /// <summary>
        /// When not sent, metadata is taken as not exported.
        /// </summary>
        [DefaultValue(false)]
        public bool ExportMetadata { get; set; }
        /// <summary>
        /// For debug purpose. (Alway true)
        /// </summary>
        public bool Section { get; set; }
        /// <summary>
        /// Defaults to "en" when the caller leaves it out.
        /// </summary>
        public string Language { get; set; } = "en";
        public string ExportType { get; set; }
        /// <summary>
        /// Is current view single dossier only
        /// </summary>
        public bool IsExportAllSeqs { get; set; }
        /// <summary>
        /// Module exported, as text.
        /// </summary>
        public string Module { get; set; }
        /// <summary>
        /// Dossier type sent as text.
        /// </summary>
        public string DossierType { get; set; }
    }
}
