namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CdisStudyData
{
    /// <summary>
    /// The study data folder of a sequence whose CDISC study data files are listed or exported.
    /// </summary>
    public class CdisStudyDataModel
    {
        public long DossierKey { get; set; }

        public string SequenceNumber { get; set; }

        public string DossierType { get; set; }

        /// <summary>
        /// Template node of the study data folder (eCTD4), or its node id.
        /// </summary>
        public string TemplateNodeId { get; set; }

        /// <summary>
        /// Keyword code of the study data folder (eCTD4 CDIS path).
        /// </summary>
        public string CDISInfoPath { get; set; }

        /// <summary>
        /// Full path of the study folder in the tree; only the leaves under it are taken when set.
        /// </summary>
        public string TreeParentFullPath { get; set; }

        public string ModuleNumber { get; set; }

        public string LangCode { get; set; }
    }
}
