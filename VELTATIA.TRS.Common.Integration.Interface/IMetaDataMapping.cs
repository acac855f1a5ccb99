using System.Xml;
using VELTATIA.TRS.Common.Integration.Interface.Enum;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Integration.Interface
{
    public interface IMetaDataMapping
    {
        string MapGroupTemplateNodeIdAttribute { get; }
        XmlDocument GetMetaDataMappingXmlDocument(MetaDataMappingType mappingType);
    }
}
