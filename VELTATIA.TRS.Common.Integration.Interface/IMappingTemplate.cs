using System.Collections.Generic;
using System.Xml.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Integration.Interface
{
    public interface IMappingTemplate
    {
        string MapGroupTemplateNodeIdAttribute { get; }
        string NodeType { get; }
        IServiceHelper ServiceHelper { get; }
        XDocument GenerateRegionalMappingTemplate();
        void ProcessRegionalMappingTemplate(XElement xe, Dictionary<string, string> groupMapping, Dictionary<string, string> metadataMapping);
    }
}
