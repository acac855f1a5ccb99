namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// Resource ids of the import log messages; the number at the end is the count of arguments
    /// the message takes.
    /// </summary>
    internal static class Tables
    {
        internal const string Error_Imported_NonPdf_1 = "Error.Imported.NonPdf.1";
        internal const string Error_Import_Leaf_Failed_2 = "Error.Import.Leaf.Failed.2";
    }
}
