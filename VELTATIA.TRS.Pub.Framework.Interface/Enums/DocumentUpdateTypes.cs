namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    ///     Type of Fix document selected by user in UpdateDocumentWizard
    /// </summary>
    public enum DocumentUpdateTypes
    {
        /// <summary>
        ///     Performs Timestamp and Plainschecksum Update
        /// </summary>
        UpdateTSandPC = 0,

        /// <summary>
        ///     Update currently bound document to the latest version
        /// </summary>
        UpdateToCurrentVersion = 1,

        /// <summary>
        ///     Updates metadata
        /// </summary>
        UpdateMeta = 2,

        /// <summary>
        ///     Performs Timestamp and Plainschecksum Update and Update metadata
        /// </summary>
        UpdateTSPCandMeta = 3,

        /// <summary>
        ///     Update currently bound document to the latest version and Update metadata
        /// </summary>
        UpdateCurrentVersionandMeta = 4,
        ContentChanged = 5,
        MetaDataAndContentChanged = 6,
        PDFRendition = 7,
        // The update documents dialog's names of the first three.
        Timestamp = UpdateTSandPC,
        BindVersion = UpdateToCurrentVersion,
        MetaData = UpdateMeta
    }
}
