/*
 * Carries an application's name, number, type and description, its submissions, sequence
 * management rows and archive state, and three settings to the client; it holds no logic of its
 * own.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// An eCTD application (dossier) as the client opens it, with its submissions.
    /// </summary>
    public class Application : Core.Models.ModelBase
    {
        public string ApplicationName { get; set; }
        public int ApplicationNumber { get; set; }
        public string ApplicationType { get; set; }
        public string Description { get; set; }
        public long DelayTimeOfCheckSubmissionActivity { get; set; }
        public bool LoadVirtualScroll { get; set; }
        public bool DisableFirstdocControl { get; set; }
        /// <summary>
        /// None of the lists has an initializer, so each stays null until a caller assigns it.
        /// </summary>
        public IList<Submission> Submissions { get; set; }
        public IList<SequenceManagementModel> ListSequenceManager { get; set; }
        public ArchiveInformationModel ArchiveInformation { get; set; }
    }
}
