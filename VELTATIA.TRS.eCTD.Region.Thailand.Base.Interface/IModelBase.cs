
/*
 * Requires a settable node group ID and version string on implementing models.
 */
namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface
{
    public interface IModelBase
    {
        long NodeGroupID { get; set; }
        string Version { get; set; }
    }
}
