using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Wrapper call of the links:
    ///     ILeafBookmark,
    ///     ILeafHyperLink,
    ///     ILeafLink100
    /// </summary>
    public interface ILeafLink
    {
        /// <summary>
        /// SourceLeaf
        /// </summary>
        ILeaf SourceLeaf { get; }

        /// <summary>
        /// TargetLeaf
        /// </summary>
        ILeaf TargetLeaf { get; }

        /// <summary>
        /// Link
        /// </summary>
        ILink Link { get; }

        /// <summary>
        /// Marks a link that is not bound to one fixed target; the copy overloads in IHyperLink
        /// also take this flag.
        /// </summary>
        bool IsGeneric { get; }

        /// <summary>
        /// This method used for copy past to create a new link between the source and target.
        /// </summary>
        /// <param name="targetSourceLeaf">Target source Leaf.</param>
        /// <param name="copyLinkInfos">CopyLinkInfos</param>
        /// <param name="logger">The iLogger.</param>
        void CopyTo(ILeaf targetSourceLeaf, ICopyLinkInfos copyLinkInfos, ITrsLogger logger);
    }
}
