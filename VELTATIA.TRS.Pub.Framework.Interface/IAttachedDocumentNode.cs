using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// A document node whose document is attached to the publication rather than bound into it.
    /// </summary>
    public interface IAttachedDocumentNode : IDocumentNode
    {
    }
}
