/*
 * String keys that name failures: one for a token rejected at authentication, the rest for saving,
 * reading and deleting advanced searches and their criteria, and for finding dossiers. Each value
 * has the form "Area.Reason", and the part before the dot groups the keys. These are constants, so
 * their values are copied into calling code when it is compiled, and a changed value only reaches
 * code that is rebuilt.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public static class ErrorCodes
    {
        #region Authentication
        public const string INVALID_TOKEN = "Auth.InvalidToken";        
        #endregion

        #region Error Code for Advanced Search
        public const string SEARCH_FAILURE_SAVINGSEARCH = "AdvancedSeach.FailureSaving";
        
        public const string SEARCH_FAILURE_EXISTINGSEARCH = "AdvancedSeach.ExistingSearch";
        
        public const string SEARCH_FAILURE_EXISTINGSEARCHCRITERIA = "AdvancedSeach.ExistingSeachCriteria";

        public const string SEARCH_FAILURE_DELETINGSEARCH = "AdvancedSeach.FailureDeletingSearch";

        public const string SEARCH_FAILURE_SAVINGFILTER = "AdvancedSearch.FailureSaveFilter";

        /// <summary>
        /// This key does not equal SEARCH_FAILURE_GETINGSEARCH, because the part before the dot
        /// differs, so a check for one key never matches the other.
        /// </summary>
        public const string SEARCH_FAILURE_GETTING_SEARCH = "AdvancedSearch.FailureGettingSearch";

        public const string SEARCH_FAILURE_GETINGATTRIBUTECRITERIA = "AdvancedSeach.FailureGettingAttributeCriteria";

        public const string SEARCH_FAILURE_GETINGDOSSIERCRITERIA = "AdvancedSeach.FailureGettingDossierCriteria";

        public const string SEARCH_FAILURE_GETINGSEARCH = "AdvancedSeach.FailureGettingSearch";

        public const string DOSSIER_SEARCH_FAILURE_GETTINGDOSSIERS = "DossierSearch.FailureGettingDossiers";
        public const string DOSSIER_SEARCH_FAILURE_GETTINGDOSSIER_BY_DOCUMENT_PATH = "DossierSearch.FailureGettingDossierByDocumentPath";
        #endregion
    }
}
