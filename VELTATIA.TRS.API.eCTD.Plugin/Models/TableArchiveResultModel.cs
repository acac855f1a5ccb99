using VELTATIA.TRS.API.Core.Models;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Archive result for one application, with one entry per submission in SubmissionResults.
    /// </summary>
    public class TableArchiveResultModel : ModelBase
    {
        /// <summary>
        /// Application Key
        /// </summary>
        public long ApplicationKey { get; set; }

        /// <summary>
        /// Archive the result of submissions
        /// </summary>
        public IList<TableArchiveSubmissionResultModel> SubmissionResults { get; set; }
    }

    /// <summary>
    /// Each archive kind has its own message list. These lists have no default and stay null unless
    /// set, unlike TableArchiveModel.ResultMessage.
    /// </summary>
    public class TableArchiveSubmissionResultModel : ModelBase
    {
        /// <summary>
        /// Submission Key
        /// </summary>
        public long SubmissionKey { get; set; }

        /// <summary>
        /// Submission Number
        /// </summary>
        public string SubmissionNumber { get; set; }

        /// <summary>
        /// Result of archiving hyperlinks
        /// </summary>
        public IList<ErrorMessage> ArchiveHyperlinksResultMessage { get; set; }

        /// <summary>
        /// Result of archiving bookmarks
        /// </summary>
        public IList<ErrorMessage> ArchiveBookmarksResultMessage { get; set; }

        /// <summary>
        /// Result of archiving notes
        /// </summary>
        public IList<ErrorMessage> ArchiveAnnotationsResultMessage { get; set; }
    }
}
