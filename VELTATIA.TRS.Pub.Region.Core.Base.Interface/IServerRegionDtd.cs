namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// The publishing side of a server region of one DTD version.
    /// </summary>
    public interface IServerRegionDtd : IServerRegion, Common.Region.Core.Base.Interface.IServerRegionDtd
    {
    }
}
