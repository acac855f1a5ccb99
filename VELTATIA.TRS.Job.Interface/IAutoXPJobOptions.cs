/*
 * Job options that extend IJobOptions with settings for tracking files, mapping files, link and
 * bookmark conversion and the compilation cluster, plus paths to JSON option files. Publication
 * and publishing options are set and read as name/value strings. Publishing options also take an
 * optional selectedContainer that defaults to null.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.Job.Interface
{
    public interface IAutoXPJobOptions : IJobOptions
    {
        ECTDTrackingType TrackingType { get; set; }
        string TrackingFileLocation { get; set; }
        string TrackingFileName { get; set; }
        string MappingFilePath { get; set; }
        bool IsConvertLink { get; set; }
        bool IsConvertBookmark { get; set; }
        bool IsSkipIfExist { get; set; }
        bool IsBypassICHNamingCheck { get; set; }
        string CompilationClusterName { get; set; }
        string CompilationClusterID { get; set; }
        string CompilationOptsJsonPath { get; set; }
        string PublicationOptsJsonPath { get; set; }
        string PublishingOptsJsonPath { get; set; }
        string ContentPlanName { get; set; }
        void SetPublicationOption(string name, string value);
        string GetStringPublicationOption(string name);
        void SetPublishingOption(string name, string value, string selectedContainer=null);
        string GetStringPublishingOption(string name, string selectedContainer = null);
    }
}
