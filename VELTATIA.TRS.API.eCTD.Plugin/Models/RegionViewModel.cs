/*
 * Region code with nullable start sequence, name and DTD version.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class RegionViewModel : Core.Models.ModelBase
    {
        public string Region { get; set; }
        public string? StartSequence { get; set; }
        public string? RegionName { get; set; }
        public string? RegionDTDVersion { get; set; }
    }
}
