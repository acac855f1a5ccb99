namespace VELTATIA.TRS.Common.Package.Interface
{
    /// <summary> Finds the loaded plug-in packages by region, ICH or ELNEREN DTD version. </summary>
    public interface ITrsApplication
    {
        IMefPackage FindRegionMefPackage(string region, string version);
        IMefPackage FindIchMefPackage(string version);
        IMefPackage FindElnerenMefPackage(string version);
        T GetExportVlue<T>(string contractName);
    }
}
