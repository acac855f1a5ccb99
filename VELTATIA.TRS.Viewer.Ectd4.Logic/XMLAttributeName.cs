namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    /// <summary>
    /// Attribute names of the eCTD 4 (HL7 RPS) submission unit message.
    /// </summary>
    public static class XMLAttributeName
    {
        public const string CHARSET = "charset";
        public const string ROOT = "root";
        public const string VALUE = "value";
        public const string XLINK_HREF = "xlink:href";
    }
}
