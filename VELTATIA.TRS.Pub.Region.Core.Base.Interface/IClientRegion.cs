namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// The publishing side of a client region.
    /// </summary>
    public interface IClientRegion : Common.Region.Core.Base.Interface.IClientRegion
    {
        ICreation Creation { get; }
        IPublisher Publisher { get; }
    }
}
