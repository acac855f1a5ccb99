/*
 * View model for a study within a submission and application: its ID, title, node group, version,
 * template and folder object. It also holds the flags that control titling, node extension
 * creation, outdated status and bypassing the naming convention.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ElnerenViewModel : Core.Models.ModelBase
    {
        public long ApplicationID { get; set; }
        public long SubmissionID { get; set; }
        public string StudyTitle { get; set; }
        public string StudyID { get; set; }
        public string NodeGroupID { get; set; }
        public bool IsDefaultTitleRequired { get; set; }
        public string ElnerenVersion { get; set; }
        public long FolderObjectID { get; set; }

        /// <summary>
        /// A study with ID 123 gets the title "ELNEREN-123" when the default is required, otherwise
        /// StudyTitle, which may be null.
        /// </summary>
        public string Title
        {
            get
            {
                // The flag alone chooses the branch, so a study with IsDefaultTitleRequired set
                // ignores any StudyTitle it has.
                if (IsDefaultTitleRequired)
                {
                    // A null StudyID gives "ELNEREN-" with nothing after it, because string
                    // concatenation treats null as empty.
                    return "ELNEREN-" + StudyID;
                }
                return StudyTitle;
            }
        }

        /// <summary>
        /// Separate from the Title getter, which builds its default from StudyID and never reads
        /// this property.
        /// </summary>
        public string DefaultTitle { get; set; }

        public string ElnerenTemplate { get; set; }
        public bool IsCreateNodeExtension { get; set; }
        public bool IsOutdated { get; set; }
        public bool IsByPassNamingConvention { get; set; }
    }
}
