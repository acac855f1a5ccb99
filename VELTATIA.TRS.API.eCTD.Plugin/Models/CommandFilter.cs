using System.Collections.Generic;
using VELTATIA.TRS.Common.Integration.Core.Model;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A lifecycle command a client runs on a leaf (by its registered name), with the command's settings and the explorer view to refresh.
    /// </summary>
    public class CommandFilter
    {
        public long ApplicationId { get; set; }
        public long SubmissionId { get; set; }
        public long LeafId { get; set; }
        public string Command { get; set; }
        public EAEUPropertyLeaf EAEUProperties { get; set; }
        public bool IsValidMetadataFolder { get; set; }
        public double NewSortOrder { get; set; }
        public List<InheritLifeCycleModel> InheritList { get; set; }
        public ExplorerFilterModel ExplorerFilter { get; set; }
    }
}
