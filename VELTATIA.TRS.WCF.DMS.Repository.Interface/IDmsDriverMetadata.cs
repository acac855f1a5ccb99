namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    /// <summary>
    /// The MEF metadata view of an exported DMS driver repository.
    /// </summary>
    public interface IDmsDriverMetadata
    {
        string DriverName { get; }
        string DriverType { get; }
        int SortOrder { get; }
    }
}
