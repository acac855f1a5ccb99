using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    /// <summary>
    /// A doc-content element of an ELNEREN XML document.
    /// </summary>
    public interface IDocContentElement
    {
        string HRef { get; }
        string Title { get; }
        long ReferenceKey { get; }
        string FileTag { get; }
        string SiteIdentifier { get; }
        bool Validate(ILeafObject leaf);
    }
}
