/*
 * Column names of the archive dossier table, kept as constants for row reads.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Columns of VWR_ArchiveDossier.</summary>
    internal static class DOSSIER_FIELD
    {
        public const string DossierKey = "DossierKey";
        public const string DossierName = "DossierName";
        public const string DossierType = "DossierType";
        public const string ECTDConnectionKey = "ECTDConnectionKey";
        /// <summary>
        /// The constant's name is upper case, but the column text is "Inactive"; row lookups use
        /// the text.
        /// </summary>
        public const string INACTIVE = "Inactive";
        public const string LastCachingDate = "LastCachingDate";
        public const string LastOpenedDate = "LastOpenedDate";
        public const string RepositoryKey = "RepositoryKey";
        public const string UpdatedDate = "UpdatedDate";
        public const string UpdatingBy = "UpdatingBy";
        public const string ValidatedBy = "ValidatedBy";
        public const string ValidatedDate = "ValidatedDate";
    }
}
