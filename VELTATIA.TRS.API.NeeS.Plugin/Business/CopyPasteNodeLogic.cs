/*
 * Pastes a set of copied nodes from a source publication under a chosen node of a destination
 * publication, which may be the same publication. Three collaborators are each built lazily from a
 * factory injected by Unity and then cached in a private field: publication logic, the publication
 * browser service and the paste command. PasteNodes loads both publications and picks the copied
 * nodes out of the source tree by their IDs. It sorts them, locates the target node in the
 * destination tree and hands everything to the paste command. Any failure is logged and passed on
 * to the caller.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Logic for copy and paste leaf nodes.
    /// </summary>
    public class CopyPasteNodeLogic : BaseNeeSLogic
    {
        private IPasteCommand _pasteCommand;
        private PublicationLogic _publicationLogic;
        private IPublicationBrowserLogic _publicationBrowserService;

        [Dependency]
        public Func<IPasteCommand> GetPasteCommandService { get; set; }

        /// <summary>
        /// Paste Command instance of Publication Browser
        /// </summary>
        protected IPasteCommand PasteCommandService
        {
            get
            {
                // The factory runs at most once per instance, as long as it returns non-null. With
                // no factory injected, the property yields null.
                if (_pasteCommand == null && GetPasteCommandService != null)
                {
                    _pasteCommand = GetPasteCommandService();
                }

                return _pasteCommand;
            }
        }

        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        /// <summary>
        /// Publication instance of Publication Browser.
        /// </summary>
        public PublicationLogic GetPublicationLogicService
        {
            get
            {
                if (_publicationLogic == null && PublicationLogic != null)
                {
                    _publicationLogic = PublicationLogic();
                }

                return _publicationLogic;
            }
        }

        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        /// <summary>
        /// Instance of Pub Browser Service
        /// </summary>
        public IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                if (_publicationBrowserService == null && GetPublicationBrowserService != null)
                {
                    _publicationBrowserService = GetPublicationBrowserService();
                }

                return _publicationBrowserService;
            }
        }

        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// To paste nodes
        /// </summary>
        /// <param name="request">parameters</param>
        /// <param name="cancellationToken">cancellation token</param>
        public async Task PasteNodes(PasteNodeRequestModel request, CancellationToken cancellationToken)
        {
            try
            {
                var user = GetServiceHelper().LoginService.User.Name;

                var destPubKey = request.TargetPubId;
                var pubKey = request.PubId;
                var nodeId = request.TargetNodeId;
                var nodes = request.CopiedNodes;
                // An empty selection is rejected before any publication is loaded.
                if (nodes.Count < 1)
                {
                    throw new Exception("Haven't any node selected");
                }

                var destPublication = await GetPublicationLogicService.GetPublication(destPubKey, true);
                var publication = await GetPublicationLogicService.GetPublication(pubKey, true);
                // Only the IDs of the copied nodes are used. The nodes themselves are taken from
                // the freshly loaded source publication, not from the request.
                var pubNodes = PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, nodes.Select(s => s.ID).ToArray(), cancellationToken);
                var sortedPubNodes = PublicationBrowserService.SortPublicationNodes(pubNodes, false, true);
                // SingleOrDefault yields null when the target ID is not found, and throws if the
                // filter returns more than one node.
                var destPubNode = PublicationBrowserService.FilterPubNodes(destPublication.RootNode.ChildNodes, new[] { nodeId }, cancellationToken).SingleOrDefault();
                // The paste command receives the copied nodes in their sorted order, together with
                // the destination publication that the target node belongs to.
                PasteCommandService.PastePubDataObject(sortedPubNodes, destPubNode, destPublication);
            }
            catch (Exception e)
            {
                Log.ErrorFormat(string.Format("Publication Paste failed: {0}", e.Message), "Publisher");
                throw e;
            }

        }
    }
}
