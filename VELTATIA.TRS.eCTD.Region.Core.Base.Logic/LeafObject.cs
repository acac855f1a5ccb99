/*
 * Overrides the leaf path so leaves point into the regional module-one XML.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class LeafObject : VELTATIA.TRS.Common.Region.Core.Base.Logic.LeafObject
    {
        protected override string GetLeafPath(Modules module, string region, string subName, string leafId, string href)
        {
            // Module and href are ignored; subName "s1", region "EU", leafId "L7" give
            // "../../../s1/m1/eu/eu-regional.xml#L7".
            return string.Format("../../../{0}/m1/{1}/{1}-regional.xml#{2}", subName, region.ToLower(), leafId);
        }
    }
}
