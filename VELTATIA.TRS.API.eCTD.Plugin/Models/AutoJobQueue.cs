/*
 * Flat carrier for one queued job, with settable properties only and nothing checked here. Each Do
 * flag sits beside a string path to a JSON options file, but nothing in this class ties a flag to
 * its path, so a job may set DoPublish with an empty PublishingOptJsonPath.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// An automation (auto building submission) job as a client queues it: the target application and sequence, the tracking file, and the compile, publication, publishing and validation steps to run.
    /// </summary>
    public class AutoJobQueue
    {
        /// <summary>
        /// The target is given twice, as numeric keys and as ApplicationName with SequenceNumber;
        /// nothing here keeps the two in step.
        /// </summary>
        public long ApplicationId { get; set; }
        public long SubmissionId { get; set; }
        public string ApplicationName { get; set; }
        public int SequenceNumber { get; set; }
        public string JobType { get; set; }
        public string Region { get; set; }
        public string IchDtd { get; set; }
        public string ElnerenDtd { get; set; }
        public string RegionalDtd { get; set; }
        /// <summary>
        /// TrackingType is an enum from the common data layer, while the tracking file's folder and
        /// name are kept as two separate strings.
        /// </summary>
        public ECTDTrackingType TrackingType { get; set; }
        public string TrackingFileLocation { get; set; }
        public string TrackingFileName { get; set; }
        public string MappingFilePath { get; set; }
        public string ContentPlanName { get; set; }
        public bool IsConvertLink { get; set; }
        public bool IsConvertBookmark { get; set; }
        public bool IsSkipIfExist { get; set; }
        public bool IsBypassICHNamingCheck { get; set; }
        public bool DoCompile { get; set; }
        public string CompilationOptJsonPath { get; set; }
        public bool DoCreatePublication { get; set; }
        public string PublicationOptJsonPath { get; set; }
        public bool DoPublish { get; set; }
        public string PublishingOptJsonPath { get; set; }
        /// <summary>
        /// The profile is likewise carried as both ProfileId and its name, region and version text.
        /// </summary>
        public string SelectedClusterName { get; set; }
        public string ProfileRegion { get; set; }
        public string ProfileVersion { get; set; }
        public long ProfileId { get; set; }
        public string ProfileName { get; set; }
    }
}
