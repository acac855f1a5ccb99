/*
 * Holds the delegate type for PublicationClosed handlers, which receive the sender and the
 * closed-publication arguments.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public class PublicationDelegate
    {
        public delegate void PublicationClosedEventHandler(object sender, IPublicationClosedEventArgs e);
    }
}
