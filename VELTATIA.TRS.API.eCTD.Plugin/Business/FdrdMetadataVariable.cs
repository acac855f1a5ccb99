namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Names of the regional metadata entries that keep a submission's FirstDoc link.
    /// </summary>
    public class FdrdMetadataVariable
    {
        public string Docbase { get; } = "FdrdDocbase";
        public string ProductCode { get; } = "FdrdProductCode";
        public string ApplicationNumberCode { get; } = "FdrdApplicationNumberCode";
    }
}
