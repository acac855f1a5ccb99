using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Template of a regional (m1) backbone. RootElementNames lists the names the root element of
    /// the region's backbone may carry; a region with its own root element overrides it.
    /// </summary>
    public class EctdTemplate : VELTATIA.TRS.Common.Region.Core.Base.Logic.EctdTemplate
    {
        public EctdTemplate() : base()
        {
        }

        protected virtual IList<string> RootElementNames
        {
            get
            {
                return new List<string>() { "ectd:ectd" };
            }
        }
    }
}
