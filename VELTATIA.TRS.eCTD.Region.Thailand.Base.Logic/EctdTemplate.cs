using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Provides functions are used for retrieving different templates
    /// </summary>
    public class EctdTemplate : Core.Base.Logic.EctdTemplate
    {
        public EctdTemplate() { }

        protected override IList<string> RootElementNames
        {
            get
            {
                // Both the ICH root element and the Thai regional root element are accepted as
                // template roots.
                return new List<string>() { "ectd:ectd", "th_ectd" };
            }
        }
    }
}
