using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Leaf link whose underlying link is a hyperlink.
    /// </summary>
    public interface ILeafHyperLink : ILeafLink
    {
        /// <summary>
        /// The IHyperLink interface of this LeafHyperLink.
        /// </summary>
        IHyperLink HyperLink { get; }
    }
}
