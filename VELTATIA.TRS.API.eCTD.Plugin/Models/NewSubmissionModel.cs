/*
 * Request to create a new submission in an application. It carries the sequence, ICH and region,
 * numeric status, default copy and output folders, description and submissions to inherit from. It
 * also holds inheritance and lifecycle newer-file-check switches, the region and ICH template
 * lists, primary or non-primary flags and a numeric detached value.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class NewSubmissionModel : Core.Models.ModelBase
    {
        public long ApplicationID { get; set; }
        public string ApplicationName { get; set; }
        public string Sequence { get; set; }
        public string Ich { get; set; }
        public string Region { get; set; }
        /// <summary>
        /// Numeric here, while NewAppSubFromPublicationModel holds SubmissionStatus as a string.
        /// </summary>
        public long SubmissionStatus { get; set; }
        public string DefaultCopyFolder { get; set; }
        public string DefaultOutputFolder { get; set; }
        public string ApplicationDescription { get; set; }
        public string[] InheritFromSubmissions { get; set; }
        public bool EnableToInheritIch { get; set; }
        public bool EnableToCheckForNewerVersionOfFilesForLifeCycle { get; set; }
        public IEnumerable<IEctdTemplate> RegionTemplate { get; set; }
        public IEnumerable<IEctdTemplate> IchTempldate { get; set; }
        /// <summary>
        /// IsNonPrimarySubmission and IsPrimarySubmission are independent flags. Nothing in this
        /// class keeps them opposite.
        /// </summary>
        public bool IsNonPrimarySubmission { get; set; }
        public bool IsPrimarySubmission { get; set; }
        /// <summary>
        /// A long rather than a bool, defaulting to zero.
        /// </summary>
        public long IsDetached { get; set; }
    }
}
