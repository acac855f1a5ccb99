/*
 * Holds one row of a CDIS export, with every column stored as a string, including PriorityNumber,
 * StudyGroupOrder and SequenceNumber. Because SequenceNumber is used for sorting and is text, an
 * ordinal sort places "10" before "9" unless values share one length.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute
{
    /// <summary>
    /// For CDIS Export model
    /// </summary>
    public class CDISExportModel
    {
        public string FileName { get; set; }

        public string FileTitle { get; set; }

        public string PriorityNumber { get; set; }

        public string Operations { get; set; }

        public string ContextOfUser { get; set; }

        public string SourceFileLocation { get; set; }

        public string StudyCategory { get; set; }

        public string AnalysisType { get; set; }

        public string TerminologyTabulation { get; set; }

        public string TerminologyAnalysis { get; set; }

        public string StudyGroupOrder { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// For sorting
        /// </summary>
        public string SequenceNumber { get; set; }

        /// <summary>
        /// For Japanese character code
        /// </summary>
        public string JapaneseCharacterCode { get; set; }
    }
}
