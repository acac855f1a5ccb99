/*
 * Declares the publishing client region, which extends the common client region with abstract
 * creation and publisher accessors.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public abstract class ClientRegion :
        VELTATIA.TRS.Common.Region.Core.Base.Logic.ClientRegion,
        VELTATIA.TRS.Pub.Region.Core.Base.Interface.IClientRegion
    {
        public abstract Interface.ICreation Creation { get; }
        public abstract Interface.IPublisher Publisher { get; }
    }
}
