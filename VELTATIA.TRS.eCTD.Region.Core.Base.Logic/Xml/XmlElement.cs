/*
 * Regional XML element that adds no behaviour to the core element; each constructor forwards to
 * the base, the parameterless one is marked for Unity, and the others wrap an existing System.Xml
 * element, optionally with metadata.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using System.Xml;
using Unity;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Xml
{
    public class XmlElement : eCTD.Core.Base.Xml.XmlElement
    {
        [InjectionConstructor]
        public XmlElement()
        {
        }

        public XmlElement(IXmlDocument xmlDocument, System.Xml.XmlElement xmlElement) : base(xmlDocument, xmlElement)
        {
        }

        public XmlElement(IXmlDocument xmlDocument, System.Xml.XmlElement xmlElement, IMetaData metadata) : base(xmlDocument, xmlElement, metadata)
        {
        }
    }
}
