/*
 * Request shapes for paging a dossier's sequences and for setting the Inactive flag on some of
 * them. SequenceInactiveRequest carries its updates as SequenceModel entries, each naming one
 * submission by key and number. The result reports only a bool.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.SequenceManagement
{
    public class SequenceManagementRequest
    {
        public long DossierKey { get; set; }

        public int PageNumber { get; set; }

        public bool IsRefresh { get; set; }
    }

    public class SequenceInactiveRequest
    {
        public long DossierKey { get; set; }

        public int CurrentPage { get; set; }

        /// <summary>
        /// Not initialised; null unless the caller supplies a list.
        /// </summary>
        public List<SequenceModel> SubmissionUpdates { get; set; }
    }

    public class SequencesUpdateResult
    {
        public bool Success { get; set; }
    }

    public class SequenceModel
    {
        public long SubmissionKey { get; set; }

        public string SequenceNumber { get; set; }

        public bool Inactive { get; set; }
    }
}
