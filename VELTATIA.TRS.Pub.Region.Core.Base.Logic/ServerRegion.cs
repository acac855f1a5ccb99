/*
 * Server counterpart of the publishing client region, with creation and publisher as read-only
 * properties rather than abstract ones.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public abstract class ServerRegion :
        VELTATIA.TRS.Common.Region.Core.Base.Logic.ServerRegion,
        VELTATIA.TRS.Pub.Region.Core.Base.Interface.IServerRegion
    {
        public Interface.ICreation Creation { get; }
        public Interface.IPublisher Publisher { get; }
    }
}
