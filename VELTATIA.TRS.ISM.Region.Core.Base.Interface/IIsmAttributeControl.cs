namespace VELTATIA.TRS.ISM.Region.Core.Base.Interface
{
    /// <summary>
    /// The custom metadata (attribute) editor a region package supplies to ISM.
    /// </summary>
    public interface IIsmAttributeControl
    {
    }
}
