/*
 * Plain holder that pairs the ICH template's name, type and version with the regional template's;
 * it has no behavior.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class Template : ITemplate
    {
        public string ICHTemplateName { get; set; }

        public string ICHType { get; set; }

        public string ICHVersion { get; set; }

        public string RegionalTemplateName { get; set; }

        public string RegionalType { get; set; }

        public string RegionalVersion { get; set; }
    }
}
