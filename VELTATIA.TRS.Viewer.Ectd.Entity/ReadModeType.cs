/*
 * Read modes that select how dossier data is loaded, searched or refreshed. Values are implicit
 * and follow declaration order, with None at 0 as the default. Adding a member anywhere but at the
 * end renumbers every later member, which matters wherever these values are stored or compared as
 * integers.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public enum ReadModeType
    {

        None,
        All,
        CurrentView,
        CummulateTreeView,
        Single,

        //To prevent infinite loop may happen when refers to stationery xml file
        Metadata,

        ExpandAllNode,
        OpenMetadata,

        //For cross reference view
        SearchLeafByLeafId,
        SearchLeafByDocumentReference,
        SearchLeafByXHref,
        SearchLeafNoneIdOrHref,
        SearchLeafByCheckSum,
        SearchLifeCycleNotInLeafId,
        Caching,
        ViewStudyData,

        //For instance view
        GetEctdKeys,

        ContentSearch,

        //for init combo related sequence
        InitComboRelatedSequence,

        //for refresh combo related sequence
        Refresh,
        NavigationMode,
        /// <summary>
        /// IntialDossier and InitialDossier further down are separate members with different
        /// values, so code that sets one and tests for the other finds no match.
        /// </summary>
        IntialDossier,
        RefreshComboRelatedSequence,
        MetadataAndContent,
        GetLockSection,

        //For Submission Worflow Status Report
        WorkflowStatusReport,
        BothMetaData,
        CheckedIn,
        CheckedOut,
        DefaultView,
        DirectView,
        DocumentId,
        FetchAllLeaf,
        FileName,
        FileSystemStructure,
        FindReference,
        Full,
        FullCeroTreeView,
        FullCeroTreeViewWithoutTocSelectedNode,
        FullDossierWithDefaultNodes,
        FullDossierWithHierarchyStructure,
        FullDossierWithSearch,
        FullDossierWithTreeView,
        GetAll,
        GetAllByDocumentId,
        GetAllByHref,
        GetAllByLeafId,
        GetLeafChildren,
        HashCode,
        InitialDossier,
        Lazy,
        LeavesContent,
        ModifiedOnly,
        ModuleMetadata,
        /// <summary>
        /// Non is a separate member from None; only None is 0 and the default.
        /// </summary>
        Non,
        Normal,
        Outline_2,
        RandomSubmissionWhenModuleView,
        RandomSubmissionWhenRefresh,
        ReadOnly,
        ReadSequenceNumber,
        ReadSubmissionMetadata,
        SearchByChecksum,
        SearchByContent,
        SearchByHrefLink,
        SearchById,
        SearchContent,
        SingleLeafByFilePath,
        SingleLeafByLeafId,
        TreeMetadataFlatten,
        ValidateSequence
    }
}
