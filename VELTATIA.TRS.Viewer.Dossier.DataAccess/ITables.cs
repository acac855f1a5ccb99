namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>The viewer index tables, as the index queries name them.</summary>
    internal static class ITables
    {
        public const string DOSSIER = "VWR_ArchiveDossier";
        public const string SUBMISSIONS = "VWR_Indx_Submission";
    }
}
