namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Publication tree bitmap indexes. Order of enum strings need to match the bitmap indexes
    /// </summary>
    public enum PubTreeBitmap
    {
        /// <summary>
        /// The none, this is used to apply no bitmaps to the pub tree.
        /// </summary>
        None = -1,

        /// <summary>
        /// The closed folder.
        /// </summary>
        CloseFolder = 0,

        /// <summary>
        /// The open folder.
        /// </summary>
        OpenFolder = 1,
        /// <summary>
        /// The volume.
        /// </summary>
        Volume,
        /// <summary>
        /// The volume grouped.
        /// </summary>
        VolumeGrouped,
        /// <summary>
        /// The volume locked.
        /// </summary>
        VolumeLocked,
        /// <summary>
        /// The volume overloaded.
        /// </summary>
        VolumeOverloaded,
        /// <summary>
        /// The volume overloaded grouped.
        /// </summary>
        VolumeOverloadedGrouped,
        /// <summary>
        /// The volume overloaded locked.
        /// </summary>
        VolumeOverloadedLocked,
        /// <summary>
        /// The volume in threshold.
        /// </summary>
        VolumeInThreshold,
        /// <summary>
        /// The volume in threshold locked.
        /// </summary>
        VolumeInThresholdLocked,
        /// <summary>
        /// The volume in threshold grouped.
        /// </summary>
        VolumeInThresholdGrouped,

        /// <summary>
        /// The cover.
        /// </summary>
        Cover,
        /// <summary>
        /// The document.
        /// </summary>
        Document,
        /// <summary>
        /// The attached document.
        /// </summary>
        AttachedDocument,
        /// <summary>
        /// The node cover page node.
        /// </summary>
        NodeCoverPageNode,
        /// <summary>
        /// The slipsheet.
        /// </summary>
        Slipsheet,
        /// <summary>
        /// The tab.
        /// </summary>
        Tab,
        /// <summary>
        /// The table of contents.
        /// </summary>
        TOC,
        /// <summary>
        /// The table of links.
        /// </summary>
        TOL,
        /// <summary>
        /// The table of figures.
        /// </summary>
        TOF,
        /// <summary>
        /// The table of tabels.
        /// </summary>
        TOT,
        /// <summary>
        /// The table.
        /// </summary>
        Table,
        /// <summary>
        /// The Split document.
        /// </summary>
        SplitDocument,
        /// <summary>
        /// The placeholder.
        /// </summary>
        Placeholder,
        /// <summary>
        /// The delete.
        /// </summary>
        Delete,
        /// <summary>
        /// The XML source.
        /// </summary>
        XML,
        /// <summary>
        /// The warning.
        /// </summary>
        Warning,
        /// <summary>
        /// The node locked.
        /// </summary>
        NodeLocked,
        /// <summary>
        /// The node unlocked.
        /// </summary>
        NodeUnlocked,
        /// <summary>
        /// The node compiled.
        /// </summary>
        NodeCompiled,
        /// <summary>
        /// The node finalized.
        /// </summary>
        NodeFinalized,
        /// <summary>
        /// The node grouped.
        /// </summary>
        NodeGrouped,
        /// <summary>
        /// The Documentum.
        /// </summary>
        Documentum,
        /// <summary>
        /// The Documentum_DMS (supports DMS Image 'hover' Property Viewer display)
        /// </summary>
        Documentum_DMS,
        /// <summary>
        /// The Tortenex.
        /// </summary>
        Tortenex_DMS,
        /// <summary>
        /// The SharePoint_DMS.
        /// </summary>
        SharePoint_DMS,
        /// <summary>
        /// The OpenText.
        /// </summary>
        OpenText_DMS,
        /// <summary>
        /// The Amazon S3.
        /// </summary>
        AmazonS3_DMS,
        /// <summary>
        /// The Cara Health.
        /// </summary>
        Cara_DMS,
        /// <summary>
        /// The link.
        /// </summary>
        Link,
        /// <summary>
        /// The comment.
        /// </summary>
        Comment,
        /// <summary>
        /// The error.
        /// </summary>
        Error,
        /// <summary>
        /// The new version indicator.
        /// </summary>
        NewVersionIndicator,
        /// <summary>
        /// The pdf indicator.
        /// </summary>
        PdfRenditionIndicator,
        /// <summary>
        /// The stopped document.
        /// </summary>
        StoppedDocument,
        /// <summary>
        /// The draft indicator.
        /// </summary>
        DraftIndicator,
        // The web publication tree's icons, in the order the node model first names them.
        BookstackIcon,
        Merge,
        Split,
        DocumentIcon,
        V1LockedThreshExceeded,
        V1GroupedThreshExceeded,
        V1ThreshExceeded,
        VolumeMine,
        VolumeExceeds20,
        V1Locked,
        V1Grouped,
        V1YellowClosed,
        Outline,
        Customdocument,
        SimpleTable,
        TableHorizontalHeader,
        TableBoth,
        TableVerticleHeader,
        TableFooter,
        /// <summary>
        /// No icon: the node model leaves it out of a node's icons where it checks for it.
        /// </summary>
        NullImage,
        Locked,
        Grouped,
        SharePoint,
        OpenText,
        TortenexVault,
        AmazonS3,
        Cara,
        AcrobatImage,
        NewerVersionAvailable,
        DraftDocument,
        OmitFromToc
    }
}
