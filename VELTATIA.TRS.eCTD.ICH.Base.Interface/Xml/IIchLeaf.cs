/*
 * ICH leaf element that adds its XmlLang string and a lookup of the novel excipient as an
 * IProperty.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IProperty = VELTATIA.TRS.eCTD.Core.Interface.IProperty;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml
{
    public interface IIchLeaf : VELTATIA.TRS.eCTD.Core.Interface.Xml.ILeafElement
    {
        IProperty GetNovelExcipient();
        string XmlLang { get; }
    }
}
