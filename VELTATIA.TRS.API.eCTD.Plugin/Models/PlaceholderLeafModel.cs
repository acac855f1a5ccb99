/*
 * Request for one placeholder leaf: title, folder path, file name, and both key and ID fields for
 * application, submission, folder node and leaf.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class PlaceholderLeafModel
    {
        public string title { get; set; }

        public string folderPath { get; set; }

        public string fileName { get; set; }

        /// <summary>
        /// Both applicationKey and applicationId exist, and nothing here ties them to each other.
        /// The same holds for the submission pair.
        /// </summary>
        public long applicationKey { get; set; }

        public long submissionKey { get; set; }

        public long folderNodeKey { get; set; }

        public long applicationId { get; set; }

        public long submissionId { get; set; }

        public long leafId { get; set; }
    }
}
