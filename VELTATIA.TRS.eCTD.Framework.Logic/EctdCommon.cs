using System.Configuration;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Framework.Logic
{
    /// <summary>
    /// Checks and lookups the eCTD editing logic shares across regions.
    /// </summary>
    public class EctdCommon
    {
        private const string BypassCheckingLockedSectionSetting = "BypassCheckingLockedSection";

        /// <summary>
        /// True when the folder and every folder below it are in the Standard state, so that the
        /// metadata they were built from may change.
        /// </summary>
        public virtual bool RecCanUpdateMetadata(IFolderObject folder)
        {
            return folder.FolderNodeStatus == FolderStatus.Standard
                && folder.SubFolders.Cast<IFolderObject>().All(RecCanUpdateMetadata);
        }

        /// <summary>
        /// True when no folder above the given one is out of the Standard state or locked for
        /// editing.
        /// </summary>
        public virtual bool RecCanUpdateMetadataParent(IFolderObject folder)
        {
            for (var parent = folder.ParentFolder; parent != null; parent = parent.ParentFolder)
            {
                if (parent.FolderNodeStatus != FolderStatus.Standard || parent.EditLocked)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The submission with the highest sequence number that is not deleted; null for an empty
        /// collection.
        /// </summary>
        public virtual ISubmission GetLatestSubmission(SubmissionCollection submissions)
        {
            return submissions?.Cast<ISubmission>()
                .Where(submission => submission.IsDeleted == 0)
                .OrderBy(submission => submission.SequenceNumber)
                .LastOrDefault();
        }

        /// <summary>
        /// True when the application settings turn off the check for sections locked by other
        /// users (BypassCheckingLockedSection = true); a missing or unreadable value keeps it on.
        /// </summary>
        public virtual bool IsBypassCheckingLockedSection()
        {
            bool bypass;
            return bool.TryParse(ConfigurationManager.AppSettings[BypassCheckingLockedSectionSetting], out bypass) && bypass;
        }
    }
}
