namespace VELTATIA.TRS.Common.PDF.Vlm.Helpers
{
    /// <summary>
    /// Results of VManager.GetDestDMSInfo: 1 the source cannot be resolved, 2 the destination is not
    /// found, OK the destination is fully known.
    /// </summary>
    public static class FileFoundResultCode
    {
        public const int OK = 3;
    }
}
