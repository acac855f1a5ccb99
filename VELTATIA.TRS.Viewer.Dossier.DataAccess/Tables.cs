/*
 * Gives three index table names, the same strings as in TableName and IndexDBConstants.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>The viewer index tables.</summary>
    internal static class Tables
    {
        public const string DOSSIER = "VWR_ArchiveDossier";
        public const string SUBMISSIONS = "VWR_Indx_Submission";
        public const string METADATAS = "VWR_Indx_Metadata";
    }
}
