namespace VELTATIA.TRS.Validation.Region.Core.Interface
{
    /// <summary>
    /// MEF export metadata of a regional validation package.
    /// </summary>
    public interface IRegionMefMetadata
    {
        string Region { get; }
        string Version { get; }
    }
}
