/*
 * Holds the current publication and raises events as it is opened, closed or updated, all with a
 * null sender and, except for closing, null arguments. Opening loads through the injected factory
 * and closes the current publication first when the result differs, so listeners see the close
 * before the open.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using Unity;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public class PublicationController : IPublicationController
    {
        #region Properties

        [Dependency]
        public Func<IPublication> GetPublication { get; set; }

        #endregion

        #region Events

        public event EventHandler PublicationOpened;
        public event PublicationDelegate.PublicationClosedEventHandler PublicationClosed;
        public event EventHandler PublicationUpdated;

        #endregion

        #region Public Instance Methods

        public IPublication Publication { get; set; }

        public void OpenPublication(long pubId, IUser user = null)
        {
            var newPublication = GetPublication().Open(pubId, user);
            // Reopening the same ID replaces the instance without a close event; e.g. open 5 then
            // 7 raises closed for 5 and then opened, while opening 5 again raises only opened.
            if (Publication != null && (newPublication == null || Publication.ID != newPublication.ID))
            {
                ClosePublication();
            }
            Publication = newPublication;
            
            // A null result leaves no publication open and raises no opened event.
            if (PublicationOpened != null && newPublication != null)
            {
                PublicationOpened(null, null);
            }
        }

        public void ClosePublication()
        {
            if (Publication == null)
            {
                return;
            }
            // The arguments capture the publication before it is cleared, so handlers receive the
            // closed one while Publication already reads null.
            var pubClosedEventArgs = new PublicationClosedEventArgs(Publication);
            Publication = null;
            if (PublicationClosed != null)
            {
                PublicationClosed(null, pubClosedEventArgs);
            }
        }

        public void UpdatePublication()
        {
            // The update event fires only while a publication is open.
            if (Publication == null)
            {
                return;
            }

            if (PublicationUpdated != null)
            {
                PublicationUpdated(null, null);
            }
        }

        #endregion
    }
}
