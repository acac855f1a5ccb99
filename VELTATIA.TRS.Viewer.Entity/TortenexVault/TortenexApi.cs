using System.Configuration;

namespace VELTATIA.TRS.Viewer.Entity.TortenexVault
{
    public static class TortenexApi
    {
        /// <summary>
        /// The indexer returns null for a missing key, and ToString then throws
        /// NullReferenceException, so the TortenexVaultApiVersion app setting must exist.
        /// </summary>
        public static string CurrentApiVersion { get { return ConfigurationManager.AppSettings["TortenexVaultApiVersion"].ToString(); } }
        /// <summary>
        /// Every path is built on each access, so changes to the configuration apply to later
        /// calls.
        /// </summary>
        public static string GetApi { get { return "/" + CurrentApiVersion; } }
        public static string QueryApi { get { return GetApi + "/query?q="; } }
        public static string AuthenticationApi { get { return GetApi + "/auth"; } }
        /// <summary>
        /// {0} is filled with the binder id through string.Format. depth=all asks for the whole
        /// nested tree.
        /// </summary>
        public static string GetFullBinder { get { return GetApi + "/objects/binders/{0}?depth=all"; } }
        public static string GetAllTypes { get { return GetApi + "/metadata/objects/documents/types"; } }
    }

}
