using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    /// <summary>
    /// A 3.2.A appendix entry whose parent is an element of an ICH index XML.
    /// </summary>
    public interface IAppendix32AExtensionForXmlElement
    {
        XmlElement ParentXmlElement { get; set; }
        IProduct ProductObject { get; set; }
        ISubstance SubstanceObject { get; set; }
        bool IsCompatible(IEctdTemplate template);
    }
}
