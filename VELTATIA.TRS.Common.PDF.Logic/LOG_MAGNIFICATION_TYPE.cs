namespace VELTATIA.TRS.Common.PDF.Logic
{
    /// <summary>
    /// Magnification types of a stored link or bookmark; the numbers are the fit values of AfcConst.
    /// </summary>
    public static class LOG_MAGNIFICATION_TYPE
    {
        public const int LOG_NAMED = AfcConst.NAMED_DEST;
    }
}
