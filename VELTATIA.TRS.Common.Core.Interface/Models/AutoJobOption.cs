/*
 * Options for an automated job that extends JobOptions with tracking, mapping, link and bookmark
 * conversion flags. Compilation, publication creation and publishing each have a Do flag and a
 * JSON options path property. Publication category, product, type, name and output location
 * describe the publication to create.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class AutoJobOption : JobOptions
    {
        public ECTDTrackingType TrackingType { get; set; }
        public string TrackingFileLocation { get; set; }
        public string MappingFilePath { get; set; }
        public bool IsConvertLink { get; set; }
        public bool IsConvertBookmark { get; set; }
        public bool IsSkipIfExist { get; set; }
        public bool IsBypassICHNamingCheck { get; set; }
        public bool DoCompile { get; set; }
        public string CompilationOptsJsonPath { get; set; }
        public bool DoCreatePublication { get; set; }
        public string PublicationOptsJsonPath { get; set; }
        public bool DoPublish { get; set; }
        public string PublishingOptsJsonPath { get; set; }
        public string PublicationCategory { get; set; }
        public string PublicationProduct { get; set; }
        public string PublicationType { get; set; }
        public string PublicationName { get; set; }
        public string PublicationOutputLocation { get; set; }
        public string TrackingFileName { get; set; }
        public string ContentPlanName { get; set; }
    }
}
