using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Xml
{
    public class XmlElement : Region.Core.Base.Logic.Xml.XmlElement
    {
        [InjectionConstructor]
        public XmlElement() : base()
        {
        }

        public XmlElement(IXmlDocument xmlDocument, System.Xml.XmlElement xmlElement) : base(xmlDocument, xmlElement)
        { }

        public XmlElement(IXmlDocument xmlDocument, System.Xml.XmlElement xmlElement, IMetaData metadata)
            : base(xmlDocument, xmlElement, metadata)
        {
        }

        /// <summary>
        /// Only title, leaf and envelope count as valid elements for this region; envelope is the
        /// Thai regional admin root.
        /// </summary>
        protected override List<string> ValidElements => new List<string>() { "title", "leaf", "envelope" };
    }
}
