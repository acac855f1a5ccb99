using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Interface.Compile
{
    /// <summary>
    /// A doc-content of an ELNEREN study, written into the compiled study XML.
    /// </summary>
    public interface IDocContent
    {
        ISubmissionBase Submission { get; }
        ILeafObject LeafObject { get; }
        IXmlElement XmlElement { get; }
        void ProcessProperty(IXmlElement docContentElement);
    }
}
