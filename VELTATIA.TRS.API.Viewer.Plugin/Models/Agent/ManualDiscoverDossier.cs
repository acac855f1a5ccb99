using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// A dossier found in a DMS folder by manual discovery.
    /// </summary>
    public class ManualDiscoverDossier
    {
        public string DossierName { get; set; }
        public string FullPath { get; set; }
        public string RegionName { get; set; }
        public string DossierType { get; set; }
        /// <summary>
        /// The folder name holds characters a file name cannot.
        /// </summary>
        public bool ContainsSpecialCharacters { get; set; }
        public bool isSupportRegion { get; set; }
        public List<ManualCacheSubmission> Submissions { get; set; }
    }
}
