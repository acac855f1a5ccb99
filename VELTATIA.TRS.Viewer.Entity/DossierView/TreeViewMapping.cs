/*
 * Gathers the attribute and key names that tree-view nodes are written and read with, so every
 * producer and consumer of a node spells them the same way. The last two groups pair each ELNEREN
 * category key with its display name.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// The values mix casing styles, such as LeafId, nodeName, IS_HIDDEN and repositorykey, so use
    /// each constant exactly as written rather than retyping the text.
    /// </summary>
    public class TreeViewMapping
    {
        public const string LEAFID_NODEATTRIBUTE = "LeafId";
        public const string IS_ELNEREN = "IsELNEREN";
        public const string IS_HIDDEN = "IS_HIDDEN";
        public const string OPERATION_NODEATTRIBUTE = "operation";
        public const string VERSION_NODEATTRIBUTE = "version";
        public const string EXTENSION_NODEATTRIBUTE = "extension";
        public const string CONTENT_TYPE = "content_type";
        public const string NODENAME_NODEATTRIBUTE = "nodeName";
        public const string DOCUMENT_TITLE = "document_title";
        public const string DOCUMENT_NAME = "object_name";
        public const string SEQUENCENUMBER_NODEATTRIBUTE = "sequenceNumber";
        public const string FILEUNCPATH_NODEATTRIBUTE = "fileUncPath";
        public const string NODETYPE_NODEATTRIBUTE = "nodeType";
        public const string METADATA_NODEATTRIBUTE = "metadata";
        /// <summary>
        /// Includes the namespace prefix, matching the XLink href attribute as it is written in
        /// eCTD XML.
        /// </summary>
        public const string XLINKHREF_NODEATTRIBUTE = "xlink:href";
        public const string COUNTRY_NODEATTRIBUTE = "country";
        public const string ISEXPAND_NODEATTRIBUTE = "isExpand";
        /// <summary>
        /// The value is isLeafCycle, which differs from the constant's name, so compare against the
        /// value when reading node attributes.
        /// </summary>
        public const string ISLIFECYCLE = "isLeafCycle";
        public const string FOLDERPATH = "folderPath";
        public const string FILE_TAG = "file_tag";
        public const string NODEINDEX = "index";
        public const string ORDER = "order";
        public const string SORT = "sort";
        public const string TEMPLATENODEID = "templateNodeId";
        public const string UNIQUEID_NODEATTRIBUTE = "UniqueId";
        public const string NODEID = "NodeID";
        public const string REGIONAL = "Regional";
        public const string PLACEHOLDER = "PlaceHolder";
        public const string PRIORLEAFID_NODEATTRIBUTE = "PriorLeafId";
        public const string STUDYID_NODEATTRIBUTE = "studyId";
        public const string SITEID_NODEATTRIBUTE = "siteId";
        public const string LEAF_STATUS = "leafStatus";
        public const string IS_LEAF_REFERENCE_LEAF = "IsleafReferenceLeaf";
        /// <summary>
        /// All lower case, unlike the RepositoryKey property of NonEctdLeaf.
        /// </summary>
        public const string REPOSITORY_KEY = "repositorykey";
        public const string DMSOBJID = "dmsObjId";
        public const string IS_FD_NODE = "IsFDNode";
        public const string FOLDER_TYPE = "FolderType";
        public const string TEMPLATE_HOLDER = "templateholder";
        public const string NODE_EXTENSION = "nodeExtension";
        public const string ELNEREN = "elneren";
        public const string PAGE_URL = "PageUrl";
        public const string GROUPED_SUB_TYPE_NODEATTRIBUTE = "groupedsubmissiontype";
        public const string DESCRIPTION_SEQUENCE_NODEATTRIBUTE = "description";
        public const string DISPLAY_TITLE = "displayTitle";
        public const string TOC_INDEX = "TOCIndex";
        public const string FILE_TAG_TITLE = "fileTagTitle";
        public const string FILE_TAG_DEPRECATED = "fileTagDeprecated";

        /// <summary>
        /// Machine keys for the four ELNEREN categories, each paired with a display name below in
        /// the same order; for example, route-of-admin pairs with Route Of Admin.
        /// </summary>
        public const string ELNEREN_CATEGORY_SPECIES = "species";
        public const string ELNEREN_CATEGORY_ROUTE_OF_ADMIN = "route-of-admin";
        public const string ELNEREN_CATEGORY_DURATION = "duration";
        public const string ELNEREN_CATEGORY_TYPE_OF_CONTROL = "type-of-control";

        /// <summary>
        /// Display names for the keys above; keep the two groups aligned one to one when adding a
        /// category.
        /// </summary>
        public const string ELNEREN_CATEGORY_NAME_SPECIES = "Species";
        public const string ELNEREN_CATEGORY_NAME_ROUTE_OF_ADMIN = "Route Of Admin";
        public const string ELNEREN_CATEGORY_NAME_DURATION = "Duration";
        public const string ELNEREN_CATEGORY_NAME_TYPE_OF_CONTROL = "Type Of Control";
    }
}
