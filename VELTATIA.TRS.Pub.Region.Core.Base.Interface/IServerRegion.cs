/*
 * Extends the common interface of the same name with Creation and Publisher.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IServerRegion : Common.Region.Core.Base.Interface.IServerRegion
    {
        ICreation Creation { get; }
        IPublisher Publisher { get; }
    }
}
