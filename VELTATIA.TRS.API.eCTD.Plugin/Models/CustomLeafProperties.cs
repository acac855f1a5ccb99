/*
 * Carries the leaf property values a client sends from the leaf properties pad, plus flags holding
 * its answers to the confirmations a save may ask for; all are plain settable properties with no
 * logic.
 */
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.eCTD.Core.Base.Model;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The leaf properties a client edits in the leaf properties pad, with its answers to the confirmations a save may ask for.
    /// </summary>
    public class CustomLeafProperties
    {
        public long Id { get; set; }
        public long ApplicationId { get; set; }
        public long SelectedSubmissionId { get; set; }
        public string LeafTitle { get; set; }
        public string XlinkHref { get; set; }
        public string Operation { get; set; }
        public string BindVersion { get; set; }
        public string Rendition { get; set; }
        public string PdfVersion { get; set; }
        public Language Language { get; set; }
        public EAEUPropertyLeaf EAEUProperties { get; set; }
        public bool IsSaveManually { get; set; }
        public bool ManuallyValidated { get; set; }
        /// <summary>
        /// Confirmations come in pairs: one flag holds the answer and the matching Answered flag
        /// says whether it was given, since a bool that defaults to false cannot tell "no" from
        /// "not asked".
        /// </summary>
        public bool LifecycleOperationChangeConfirm { get; set; }
        public bool LifecycleOperationChangeConfirmAnswered { get; set; }
        public bool SourceContentExistedConfirm { get; set; }
        public bool SourceContentExistedConfirmAnswered { get; set; }
        /// <summary>
        /// Unlike the pairs above, the naming check bypass has only an Answered flag and no
        /// separate answer.
        /// </summary>
        public bool XlinkHrefByPassNamingCheckConfirmAnswered { get; set; }
    }
}
