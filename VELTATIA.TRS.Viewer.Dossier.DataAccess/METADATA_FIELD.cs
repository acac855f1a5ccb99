/*
 * Gives three column names of the metadata table as constants.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Columns of VWR_Indx_Metadata.</summary>
    internal static class METADATA_FIELD
    {
        public const string AttrNameKey = "AttrNameKey";
        public const string SubmissionKey = "SubmissionKey";
        public const string Value = "Value";
    }
}
