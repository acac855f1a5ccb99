using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Framework.Logic.Objects
{
    /// <summary>
    /// Model for multiple node cover page node.
    /// </summary>
    public class MultipleNodeCoverModel
    {
        /// <summary>
        /// Id of publication.
        /// </summary>
        public long PubId { get; set; }

        /// <summary>
        /// Id of node.
        /// </summary>
        public long NodeId { get; set; }

        /// <summary>
        /// Content get/set.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Id of master page.
        /// </summary>
        public long MasterPageId { get; set; }

        /// <summary>
        /// Master page type.
        /// </summary>
        public MasterPageType MasterPageType { get; set; }

        /// <summary>
        /// InsertBeforeOutlines(Y or N), WCSUI211(Associate NodeCover with General.Variables)
        /// </summary>
        public bool InsertBeforeOutlines { get; set; }

        /// <summary>
        /// The cover page will be inserted before a document. (Y or N)
        /// </summary>
        public bool InsertBeforeDocuments { get; set; }

        /// <summary>
        /// The cover is before all the children documents, no matter in which level the document is.(Y) 
        /// Or the cover is before a document node only.(N)
        /// </summary>
        public bool InsertBeforeCovers { get; set; }

        /// <summary>
        /// This cover page will be counted as a page when user create TOC table. (Y or N)
        /// </summary>
        public bool CountAsPage { get; set; }

        /// <summary>
        /// When this is a single insert. (Y or N)
        /// </summary>
        public bool SingleInsert { get; set; }

        /// <summary>
        /// True if cover page should appear before the children nodes of a folder; false otherwise.
        /// </summary>
        public bool InsertBeforeChildDocuments { get; set; }

        /// <summary>
        /// The levels that the node covers insertion will be applied to
        /// </summary>
        public string Levels { get; set; }

        /// <summary>
        /// The child levels (within the levels to which the note covers insertion will be applied) 
        /// to which the node covers will be inserted.
        /// </summary>
        public string ChildLevels { get; set; }

        /// <summary>
        /// Label
        /// </summary>
        public string Label { get; set; }
    }
}
