using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Interface of NODE in PUBCLIENT environment for XML formatted dms pub sub-document or merged dms pub sub-document
    /// inserted into a document with a daughter outline document in within a publication pubtree. 
    /// </summary>
    public interface IOutlineNode : IPubNode
    {
        /// <summary>
        /// Detaches the document from this node.
        /// </summary>
        void DetachDocument();

        /// <summary>
        /// Gets the modules  check for existing
        /// </summary>
        /// <param name="moduleNumber">Number of module to be searched.</param>
        /// <returns>Module node</returns>
        IOutlineNode GetModule(int moduleNumber);

        /// <summary>
        /// Detaches the metadata from this node.
        /// </summary>
        void DetachMetadata();

        /// <summary>
        /// Returns the page count of the documents merged to this node.
        /// </summary>
        /// <returns>Page count.</returns>
        int GetMergedDocumentPageCount();

        /// <summary>
        /// Indicates whether there is an attachment for this node.
        /// </summary>
        bool HasAttachment { get; }

        /// <summary>
        /// True when the node carries a metadata entry; see AttachMetadata and DetachMetadata.
        /// </summary>
        bool IsMetadataNode { get; }

        /// <summary>
        /// Indicates whether this node holds reference to a document that has been merged with another document.
        /// </summary>
        bool IsMergeSection { get; }

        /// <summary>
        /// The metadata entry attached to the node.
        /// </summary>
        IMetaDataEntry MetadataEntry { get; set; }

        /// <summary>
        ///  Bookmark options for the entire document for generating document bookmarks.
        /// </summary>
        BookmarkOptions BookmarkOptions { get; set; }

        /// <summary>
        /// Returns a list of MergeSections from the document merged to this node.
        /// </summary>
        /// <returns>List of IDocumentNode objects.</returns>
        IList<IDocumentNode> GetMergedDocumentNodes();

        /// <summary>
        /// Returns array of children and descendants of the current node.
        /// The original children in the ChildNodes collection will be detached and then attached into a maintainable
        /// container array list. The resulting array list or nodes can be looped without regard to the level of
        /// nodes. All nodes in the original hierarchy will be maintained in the array no.
        /// </summary>
        /// <returns>ArrayList containing the full descendant hierarchy dereferenced into one-dimensional array.</returns>
        ArrayList GetFlatNodes();

        /// <summary>
        /// Sets the metadata entry.  Any exsisting entry replaced completely. This entry must be added to the parent document
        /// in order to ensure the proper inheritance of properties.
        /// </summary>
        /// <param name="mdEntry">metatdata to associate with this node.</param>
        void AttachMetadata( IMetaDataEntry mdEntry);

        /// <summary>
        /// First document child node inside the given volume; the flags choose whether nodes
        /// omitted from the table and table nodes count.
        /// </summary>
        IPubNode GetFirstDocumentChildNodeInVol( bool includeTableOmitted, bool includeTables, IVolume vol );

        /// <summary>
        /// Sets the document for the node. This will also set the nodetype to INode.DOCUMENT.  If the node has not been
        /// previously attached to a document then the documentnode is assumed to be a sub document. If a document (sub)
        /// node already exists, then this call to attach a document will be assumed to be a document merge. The method of
        /// merging is dependant upon the type of document to update.
        /// </summary>
        /// <param name="doc">Daughter document to attach</param>
        void AttachDocument(IDocument doc);

        /// <summary>
        /// Get all the outline nodes that has the same module number as the module number of this outline node.
        /// This uses local variables instead of call out to the database multiple times.  This is for the Single
        /// Document Handling where the file, lifecycle, status may and may need to be updated.  This ensures
        /// all nodes are updated.
        /// </summary>
        /// <returns>System.Collections.ArrayList</returns>
        ArrayList GetFlatNodesUsingLocalVar();
    }//end interface IOutline

}//end namespace VELTATIA.TRS.Common.Core.Interface
