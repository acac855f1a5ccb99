/*
 * Carries the closed publication to PublicationClosed handlers.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IPublicationClosedEventArgs
    {
        IPublication Publication { get; }
    }
}
