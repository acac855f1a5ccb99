namespace VELTATIA.TRS.Pub.Main.Base
{
    /// <summary>
    /// Tree bitmap kinds
    /// </summary>
    public enum PadsTreeBitmap
    {
        /// <summary>
        /// Delete bitmap
        /// </summary>
        Delete,
        /// <summary>
        /// XML bitmap
        /// </summary>
        XML,
        /// <summary>
        /// Document bitmap
        /// </summary>
        Document,
        /// <summary>
        /// Warning bitmap
        /// </summary>
        Warning,
        /// <summary>
        /// Reference bitmap
        /// </summary>
        Reference,
        /// <summary>
        /// Life cycle new bitmap
        /// </summary>
        LifeCycleNew,
        /// <summary>
        /// Life cycle append bitmap
        /// </summary>
        LifeCycleAppend,
        /// <summary>
        /// Life cycle replace bitmap
        /// </summary>
        LifeCycleReplace,
        /// <summary>
        /// Life cycle delete bitmap
        /// </summary>
        LifeCycleDelete,
        /// <summary>
        /// Node locked bitmap
        /// </summary>
        NodeLocked,
        /// <summary>
        /// Node unlocked bitmap
        /// </summary>
        NodeUnlocked,
        /// <summary>
        /// Node compiled bitmap
        /// </summary>
        NodeCompiled,
        /// <summary>
        /// Node finalized bitmap
        /// </summary>
        NodeFinalized,
        /// <summary>
        /// ELNEREN bitmap
        /// </summary>
        ELNEREN,
        /// <summary>
        /// ELNEREN category bitmap
        /// </summary>
        ELNERENCategory,
        /// <summary>
        /// Documentum bitmap
        /// </summary>
        Documentum,
        /// <summary>
        /// Link bitmap
        /// </summary>
        Link,
        /// <summary>
        /// Comment bitmap
        /// </summary>
        Comment,
        /// <summary>
        /// Error bitmap
        /// </summary>
        Error,
        /// <summary>
        /// Assign document for review bitmap
        /// </summary>
        AssignDocumentForReview

    }
}
