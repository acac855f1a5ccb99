/*
 * View shape for one submission. It holds the application name, sequence, ICH and region strings,
 * a numeric status, a copy folder and description, two inheritance switches, and the region and
 * ICH templates as IEctdTemplate sequences. It has no logic of its own.
 */
#region

using VELTATIA.TRS.Common.Core.Interface;
using System.Collections.Generic;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class SubmissionViewModel
    {
        public string ApplicationName { get; set; }
        public string Sequence { get; set; }
        public string Ich { get; set; }
        public string Region { get; set; }

        /// <summary>
        /// Long, the same width as Submission.Status.
        /// </summary>
        public long SubmissionStatus { get; set; }
        public string DefaultCopyFolder { get; set; }
        public string ApplicationDescription { get; set; }
        /// <summary>
        /// Arrays and sequences here are null until set, and callers can tell null apart from an
        /// empty array.
        /// </summary>
        public string[] InheritFromSubmissions { get; set; }
        public bool EnableToInheritIch { get; set; }
        public bool EnableToCheckForNewerVersionOfFilesForLifeCycle { get; set; }
        public IEnumerable<IEctdTemplate> RegionTemplate { get; set; }
        public IEnumerable<IEctdTemplate> IchTempldate { get; set; }
        public string[] Submissions { get; set; }
    }
}
