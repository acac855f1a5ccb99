using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Interface representing node cover page
    /// </summary>
    public interface INodeCoverPageNode : IPubNode
    {
        /// <summary>
        /// When true indicates to increase the page count for the node cover page.
        /// </summary>
        bool CountAsPage { get; }

        /// <summary>
        /// Indicates how nco should create its volume and update its owner node.
        /// </summary>
        BookmarkOptions BookmarkOptions { get; set; }

        /// <summary>
        /// ICoverPage representing this node cover.
        /// </summary>
        ICoverPage CoverPage { get; set; }

        /// <summary>
        /// Cover page to refer to when creating the node cover.
        /// </summary>
        IMasterPage MasterPage { get; }

        /// <summary>
        /// Create an instance of NodeCover
        /// </summary>
        /// <param name="insertBeforeNode">New Node Cover should be sorted just before this pub node.</param>
        /// <param name="cover">Cover Page to refer to when creating the Node Cover</param>
        /// <param name="label">Label/Title of this Node Cover</param>
        /// <returns>INodeCover instance</returns>
        INodeCoverPageNode CreateNode              (IPubNode  insertBeforeNode , ICoverPage cover , string label     );                                                   

        /// <summary>
        /// Deletes all Node Cover docments in own_leaf
        /// </summary>
        /// <param name="publication">Target Publication</param>
        void                 DeleteDocuments       ( IPublication publication, System.Collections.ArrayList levels );
        /// <summary>
        /// Factory member that returns a new node cover page node, separate from CreateNode, which
        /// also needs a position, a cover page and a label.
        /// </summary>
        INodeCoverPageNode CreateNodeCoverPageNode();
    }//end INodeCoverPageNode
}//end namespace VELTATIA.TRS.Common.Core.Interface
