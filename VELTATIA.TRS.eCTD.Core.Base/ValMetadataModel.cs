/*
 * Plain data holder for validation metadata: application and submission keys, node group keys,
 * functions, application numbers, template type and a web metadata node group. The lists stay null
 * until assigned.
 */
using System.Collections.Generic;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class ValMetadataModel
    {
        public long ApplicationKey { get; set; }

        public long SubmissionKey { get; set; }

        public List<long> NodeGroupKeys { get; set; }

        public List<string> Functions { get; set; }

        public List<string> ApplicationNumber { get; set; }

        public string TemplateType { get; set; }
        public WebObjects.WebMetaDataNodeGroup MetaDataNodeGroup { get; set; }
    }
}
