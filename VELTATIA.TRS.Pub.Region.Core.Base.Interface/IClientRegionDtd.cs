namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// The publishing side of a client region of one DTD version.
    /// </summary>
    public interface IClientRegionDtd : IClientRegion, Common.Region.Core.Base.Interface.IClientRegionDtd
    {
    }
}
