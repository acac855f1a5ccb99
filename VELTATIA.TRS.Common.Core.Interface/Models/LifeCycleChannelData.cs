/*
 * Pairs a submission with a root folder in one object.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class LifeCycleChannelData
    {
        public ISubmission Submission { get; set; }
        public IFolderObject RootFolder { get; set; }
        /// <summary>
        /// Stores both arguments unchecked, so either may be null.
        /// </summary>
        public LifeCycleChannelData(ISubmission submission, IFolderObject rootFolder)
        {
            this.Submission = submission;
            this.RootFolder = rootFolder;
        }
    }

}
