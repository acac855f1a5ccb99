/*
 * Identifies a submission by key, application and submission IDs, region, and the Ich and
 * ModuleInfo strings.
 */
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSSubmissionInfoModel
    {
        public string Key { get; set; }

        public string ApplicationId { get; set; }

        public string SubmissionId { get; set; }

        public string Region { get; set; }

        public string Ich { get; set; }

        public string ModuleInfo { get; set; }
    }
}
