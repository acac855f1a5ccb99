namespace VELTATIA.TRS.Common.PDF.Logic
{
    /// <summary>
    /// Action types of a stored link or bookmark; the numbers are the ACT_ values of AfcConst.
    /// </summary>
    public static class TRS_ACTION_TYPE
    {
        public const int TRS_GOTO = AfcConst.ACT_GOTO;
        public const int TRS_GOTO_REMOTE = AfcConst.ACT_GOTOR;
        public const int TRS_FILE_NAME = AfcConst.ACT_OPENFILE;
        public const int TRS_URL = AfcConst.ACT_URL;
    }
}
