/*
 * Supplies the cached node-history table for the current publication, loading it once from the
 * history repository. It clears the caches whenever the publication controller reports that a
 * publication was opened. The handler for that event is attached on the first read of the table,
 * so resets can only follow that first read.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using Unity;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

using log4net;

using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;

using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Nodes
{
    public class PubNodeHistory : VELTATIA.TRS.Common.Core.Logic.PubNodeHistory
    {

        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IPublicationController _publicationController;

        #region Constructors
        public PubNodeHistory(IPubNode node)
            : base(node)
        {
        }

        public PubNodeHistory(IPubNode node, IPublication publication)
            : base(node, publication)
        {
        }
        #endregion

        #region Dependency Injection Properties



        [Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }

        /// <summary>
        /// Resolved once from the injected factory and cached; stays null while no factory is set.
        /// </summary>
        protected IPublicationController PublicationController
        {
            get
            {
                if (_publicationController == null && GetPublicationController != null)
                {
                    _publicationController = GetPublicationController();
                }
                return _publicationController;
            }
        }
        #endregion

        /// <summary>
        /// Takes the publication from this object first, then from the node, then from the
        /// controller. It returns null when none of them has one. HistoryForAllNodes is filled only
        /// when empty, so later reads reuse it until a reset. Any exception is logged, and the
        /// current cache, possibly null, is returned.
        /// </summary>
        public override DataTable NodeHistoryForCurrentPubCache
        {
            get
            {
                try
                {
                    // Subscribed keeps the handler from being attached again on later reads.
                    if (!Subscribed)
                    {
                        PublicationController.PublicationOpened += PublicationController_PublicationOpened;
                        Subscribed = true;
                    }
                    if (
                        (PublicationController.Publication == null)
                        && (Publication == null) && (Node.Publication == null))
                    {
                        return null;
                    }
                    var pub = Publication ?? Node.Publication ?? PublicationController.Publication;
                    if (HistoryForAllNodes == null)
                    {
                        HistoryForAllNodes = DBNodeHistoryRepository.GetAllForPub(pub.ID);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return HistoryForAllNodes;
            }
        }

        /// <summary>
        /// Clears both caches so the next read of the history table queries the repository again.
        /// </summary>
        private void PublicationController_PublicationOpened(object sender, EventArgs e)
        {
            ResetJobKeyCache();
            ResetPubNodeHistoryCache();
        }
    }
}
