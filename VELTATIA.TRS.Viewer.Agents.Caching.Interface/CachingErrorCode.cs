/*
 * Holds integer result codes for caching, with zero meaning success and a distinct negative value
 * for each failure.
 */
namespace VELTATIA.TRS.Viewer.Agents.Caching.Interface
{
    public class CachingErrorCode
    {
        /// <summary>
        /// Zero is the only non-negative code, so callers can test for failure with a sign check.
        /// </summary>
        public static int SUCCESS_CACHE = 0;
        public static int DELETED_DOSSER_ERROR = -1;
        public static int INVALID_CHECKSUM_ERROR = -2;
        public static int OTHER_PROGRESSING_AGENT_ERROR = -3;
        public static int INVALID_DOSSIER_ERROR = -4;
        public static int UNKNOWN_ERROR = -5;
        public static int DELETED_SEQUENCE_ERROR = -6;
        public static int INVALID_XML = -7;
    }
}
