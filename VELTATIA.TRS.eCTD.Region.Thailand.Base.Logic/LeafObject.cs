using System.Runtime.CompilerServices;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using Unity.Resolution;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;

    /// <summary>
    /// Leaf objects for this region point into the regional XML of the named submission.
    /// </summary>
    public class LeafObject : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.LeafObject
    {
        /// <summary>
        /// The get leaf path.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="region">The region.</param>
        /// <param name="subName">The sub name.</param>
        /// <param name="leafId">The leaf id.</param>
        /// <param name="href">The href.</param>
        /// <returns>A string containing the leaf path</returns>
        protected override string GetLeafPath(VELTATIA.TRS.Common.Data.Interface.Enums.Modules module, string region, string subName, string leafId, string href)
        {
            // The path climbs three levels and names a fragment, for example
            // "../../../0001/m1/th/th-regional.xml#leaf1". The module, region and href arguments
            // are not used.
            return $@"../../../{subName}/m1/th/th-regional.xml#{leafId}";
        }
    }

}
