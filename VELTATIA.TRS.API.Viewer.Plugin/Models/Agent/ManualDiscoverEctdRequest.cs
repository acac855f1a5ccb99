/*
 * Data-only request naming a dossier folder in a manual discovery repository, with its type and
 * region and the sequences in it to discover; it also carries a scheme, host and path base as
 * separate strings.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// The sequences of a dossier to discover by hand.
    /// </summary>
    public class ManualDiscoverEctdRequest
    {
        public ManualDiscoverRespository Respository { get; set; }
        public string DossierName { get; set; }
        public string DossierFullPath { get; set; }
        public string DossierType { get; set; }
        public string RegionName { get; set; }
        public List<ManualCacheSubmission> Submissions { get; set; }
        public string Scheme { get; set; }
        public string Host { get; set; }
        public string PathBase { get; set; }
    }
}
