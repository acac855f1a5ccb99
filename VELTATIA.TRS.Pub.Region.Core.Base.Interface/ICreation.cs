namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Creation of publications for a region.
    /// </summary>
    public interface ICreation
    {
    }
}
