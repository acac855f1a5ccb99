using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// The sequences of a dossier folder whose last modified dates are asked for.
    /// </summary>
    public class SubmissionLastModifiedDateRequest
    {
        public ManualDiscoverRespository Repository { get; set; }
        public string DossierPath { get; set; }
        public string DossierType { get; set; }
        public List<ManualCacheSubmission> Items { get; set; }
    }
}
