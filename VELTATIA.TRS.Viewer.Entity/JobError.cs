namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>The action names a failed sequence is logged under in the caching log.</summary>
    public static class JobError
    {
        public const string InvalidXml = "InvalidXml";
        public const string DtdNotSupportXml = "DtdNotSupportXml";
        public const string InvalidSeqNumber = "InvalidSeqNumber";
    }
}
