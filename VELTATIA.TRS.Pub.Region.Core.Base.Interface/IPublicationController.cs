/*
 * Opens a publication by id, updates it and closes it, exposing an event for each. The closed
 * event passes the publication to handlers through IPublicationClosedEventArgs.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IPublicationController
    {
        // An instance of the Publication Class

        IPublication Publication { get; set; }

        event EventHandler PublicationOpened;

        event EventHandler PublicationUpdated;

        event PublicationDelegate.PublicationClosedEventHandler PublicationClosed;

        void OpenPublication(long pubId, IUser user = null);

        void ClosePublication();

        void UpdatePublication();
    }
}
