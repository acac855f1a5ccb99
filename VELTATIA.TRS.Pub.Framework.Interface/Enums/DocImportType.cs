namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Identifies the document type for the import process.
    /// </summary>
    public enum DocImportType
    {
        /// <summary>
        /// Indicates that the canonical PDF is an input for the import process.
        /// </summary>
        PDF = 0,

        /// <summary>
        /// Indicates that the PDF renditions, if available, are an input for the import process.
        /// </summary>
        PDFRenditions = 1,

        /// <summary>
        /// Indicates that all available document renditions are an input for the import process.
        /// </summary>
        All = 2,

        /// <summary>
        /// Indicates a document level import: every rendition is an input, as with All.
        /// </summary>
        DOC = All,

        /// <summary>
        /// Indicates that only renditions that are PDF already are an input for the import process.
        /// </summary>
        ORIGINAL = 3,

        /// <summary>
        /// Where the import dialog takes the documents from: the sequence, the file itself, or the
        /// sequence's XML. None of them filters renditions.
        /// </summary>
        ImportDocFromSequence = 4,
        ImportDocFromFile = 5,
        ImportDocFromSequenceXML = 6
    }
}
