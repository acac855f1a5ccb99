/*
 * Builds a CheckForPdfWorker from a CheckForPdfWorkerModel, scoped either to a whole publication
 * or to one selected node and the nodes under it, and reacts to that worker's lifecycle. Before
 * the worker is created, the IDs to mark are written into NodesWithNewVersionOrRenditionIndicator
 * on the publication browser service, which this instance resolves once and keeps. When the worker
 * fails or is cancelled, the publication held by the process data is deleted from the database. A
 * failure also pushes a red bold error message to the client's connection, and completion pushes
 * "complete".
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Base;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
  public  class CheckForPdfWorkerLogic : WorkerProcessBaseLogic
    {
        /// <summary>
        /// Factory used when no node is selected; the node-scoped variant below also receives the
        /// selected node.
        /// </summary>
        [Dependency]
        public Func<bool, IPublication, CheckForPdfWorker> CreateCheckForPdfWorkerPublication { set; get; }

        [Dependency]
        public Func<bool, IPubNode, IPublication, CheckForPdfWorker> CreateCheckForPdfWorkerSelectedNode { set; get; }
        /// <summary>
        /// Get Publications
        /// </summary>
        [Dependency]
        public Func<Common.Core.Interface.IPublication> GetPublicationService { set; get; }
        /// <summary>
        /// Get Publication Browser Servicesx
        /// </summary>
        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { set; get; }

        private IPublicationBrowserLogic _publicationBrowserService;

        /// <summary>
        /// Resolved on first read and reused afterwards. It stays null while the factory is not
        /// injected, and the reads in CreateWorkerProcess would then throw.
        /// </summary>
        public IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                if (_publicationBrowserService == null && GetPublicationBrowserService != null)
                {
                    _publicationBrowserService = GetPublicationBrowserService.Invoke();
                }
                return _publicationBrowserService;
            }
        }

        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            // A model of any other type produces no worker and a null result.
            if (model is CheckForPdfWorkerModel objectModel)
            {
                try
                {
                    // 1. Publication
                    long publicationId = objectModel.PubId;
                    IPublication publication = await PublicationLogic().GetPublication(publicationId, true);
                    // The indicator set lives on the cached service, so it is cleared to drop IDs
                    // from an earlier call. The selected ID is added even when it is 0.
                    PublicationBrowserService.NodesWithNewVersionOrRenditionIndicator.Clear();
                    PublicationBrowserService.NodesWithNewVersionOrRenditionIndicator.Add(objectModel.SelectedNodeId);
                    // 2. If selected node
                    if (objectModel.SelectedNodeId != 0)
                    {
                        // 3. Node
                        var selectedNode = PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes,
                            new[] { objectModel.SelectedNodeId },
                            cancelToken).SingleOrDefault();
                        // All Child nodes
                        foreach (IPubNode node in (selectedNode as IOutlineNode).GetFlatNodes())
                        {
                            // SingleOrDefault gives null when no node matches the ID, and the
                            // loop's dereference then throws. Otherwise, every node that
                            // GetFlatNodes returns for the selection is marked.
                            PublicationBrowserService.NodesWithNewVersionOrRenditionIndicator.Add(node.ID);
                        }

                        return CreateCheckForPdfWorkerSelectedNode(true, selectedNode, publication);
                    }

                    // A SelectedNodeId of 0 means the whole publication is checked.
                    return CreateCheckForPdfWorkerPublication(true, publication);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return null;
        }

        protected override void WorkerStatusChanged(WorkerProcessStatus status, IWorkerProcessData workerProcessData)
        {
            // Base handling runs before the delete; any other status gets only the base behaviour.
            base.WorkerStatusChanged(status, workerProcessData);
            if (status == WorkerProcessStatus.Failed || status == WorkerProcessStatus.Cancelled)
            {
                // if have error -> then remove publication
                if (workerProcessData.Publication != null)
                {
                    workerProcessData.Publication.DeleteDb();
                }
            }
        }

        protected override void WorkFailed(IWorkerProcessData workerProcessData)
        {
            base.WorkFailed(workerProcessData);
            // Locking on the instance makes message sends from concurrent failure callbacks of
            // this logic object run one at a time.
            lock (this)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
                {
                    Message = "There was an error while checking version PDF and Rendition.",
                    MessageColor = ColorTranslator.ToHtml(Color.Red),
                    MessageStyle = FontStyle.Bold
                }, "PushToUser");
            }
        }

        protected override void CommonWorkFinishedProcess(IWorkerProcessData workerProcessData)
        {
            base.CommonWorkFinishedProcess(workerProcessData);
            MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
            {
                ReturnData = "complete"
            }, "PushToUser");
        }
    }

}
