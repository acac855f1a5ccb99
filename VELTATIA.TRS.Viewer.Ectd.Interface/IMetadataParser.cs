namespace VELTATIA.TRS.Viewer.Ectd.Region.Interface
{
    /// <summary>A region's reader of submission metadata; each region parser names its own.</summary>
    public interface IMetadataParser
    {
    }
}
