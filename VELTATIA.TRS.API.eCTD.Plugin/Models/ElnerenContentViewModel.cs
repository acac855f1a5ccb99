/*
 * Data holder for one document placed under a parent node of a submission in an application. It
 * carries the file tag name and value, site and region, file names and paths, and the naming-check
 * switches. It also holds a nested ElnerenViewModel that describes the study the document belongs
 * to.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ElnerenContentViewModel : Core.Models.ModelBase
    {
        public long ApplicationID { get; set; }
        public long SubmissionID { get; set; }
        public long ParentID { get; set; }
        public string Title { get; set; }
        public string FileTagName { get; set; }
        public string FileTagValue { get; set; }
        public string SiteId { get; set; }
        public bool IsBold { get; set; }
        /// <summary>
        /// A double, which leaves room for values between existing positions, such as 1.5 between 1
        /// and 2.
        /// </summary>
        public double SortOrder { get; set; }
        public string FileName { get; set; }
        public string FullFileName { get; set; }
        public string RegionName { get; set; }
        public string FullPath { get; set; }
        public string StudyID { get; set; }
        public string CopyFolderPath { get; set; }
        /// <summary>
        /// When EnableNamingCheck is set, IgnoreUnderScores is carried with it. This class applies
        /// neither flag itself.
        /// </summary>
        public bool EnableNamingCheck { get; set; }
        public bool IgnoreUnderScores { get; set; }
        public int StudyFilesCount { get; set; }
        public ElnerenViewModel ElnerenModel { get; set; }
        public string LanguageCode { get; set; }
        public bool DraftDocument { get; set; }
        public string Name { get; set; }
    }
}
