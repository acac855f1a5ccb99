/*
 * Plain settable properties with no logic or checks; the two template lists carry IEctdTemplate
 * items from the common core interface, and a list that is not set stays null.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// What a client sends to create or edit an application and its first submission.
    /// </summary>
    public class ApplicationViewModel
    {
        public string ApplicationID { get; set; }
        public string OldApplicationName { get; set; }
        public string ApplicationDescription { get; set; }
        public string Region { get; set; }
        public string Ich { get; set; }
        public string Sequence { get; set; }
        public string SubmissionStatus { get; set; }
        public bool IsDetached { get; set; }
        public string DefaultCopyFolder { get; set; }
        public string DefaultOutputFolder { get; set; }
        /// <summary>
        /// regionTemplate and ichTempldate keep their spelling and casing; renaming them changes
        /// the names that binding or serialization by property name matches.
        /// </summary>
        public IEnumerable<IEctdTemplate> regionTemplate { get; set; }
        public IEnumerable<IEctdTemplate> ichTempldate { get; set; }
    }
}
