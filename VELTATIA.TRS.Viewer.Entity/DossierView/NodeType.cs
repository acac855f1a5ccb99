/*
 * Names node kinds as fixed integer codes from 0 to 36, with each code held by one name and 16
 * left unassigned.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public enum NodeType
    {
        /// <summary>
        /// Every member has an explicit code, so new node kinds should append after 14 to keep
        /// existing tree data valid.
        /// </summary>
        Submission = 0,
        Section = 1,
        Study = 2,
        DocContent = 3,
        Lable = 4,
        Templateholder = 5,
        NodeExtension = 6,
        Elneren = 7,
        Document = 8,
        ELNERENTemplateholder = 9,
        ELNERENContentholder = 10,
        GroupTitle = 11,
        MetadataHolder = 12,
        FileTagFolder = 13,
        PlaceHolder = 14,
        COUNODE = 15,
        /// <summary>
        /// A stored 16 still casts to NodeType, but Enum.IsDefined reports it as undefined and
        /// ToString prints the bare number.
        /// </summary>
        ExtensionFolder = 17,
        Folder = 18,
        FolderMetadata = 19,
        GENERALMETANODE = 20,
        KeywordType = 21,
        Leaf = 22,
        METADATANODE = 23,
        MODULECODE = 24,
        NoWhereNodeType = 25,
        File = 26,
        ModuleRoot = 27,
        ModuleHeadingFolder = 28,
        CustomFolder = 29,
        CustomLeaf = 30,
        CustomPDF = 31,
        /// <summary>
        /// leaf (32) and Leaf (22) differ only in case and are different codes, as are folder and
        /// Folder, and module and Module.
        /// </summary>
        leaf = 32,
        folder = 33,
        module = 34,
        LifecycleLeaf = 35,
        Module = 36
    }
}
