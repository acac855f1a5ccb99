/*
 * Disposable ELNEREN compiler contract that sets the type attribute on a raw leaf XmlElement.
 */
using System.Xml;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface ICompiler : System.IDisposable
    {
        void SetTypeAttribute(XmlElement leafElement);
    }
}
