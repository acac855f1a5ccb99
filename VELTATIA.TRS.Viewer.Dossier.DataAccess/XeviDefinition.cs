namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>Names of the regional metadata attributes the viewer index stores.</summary>
    internal static class XeviDefinition
    {
        public const string DTDMetaData_ApplicationNumber = "application-number";
    }
}
