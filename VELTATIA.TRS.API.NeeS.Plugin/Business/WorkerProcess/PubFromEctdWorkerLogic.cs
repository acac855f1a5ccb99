/*
 * Creates a PubFromEctdWorker from a PubFromEctdWorkerModel and reacts to the worker's lifecycle.
 * A publication is initialised from the model through the base PublicationLogic, its root's
 * children are cleared, and it is saved through the publication explorer service. The saved copy
 * is attached to the custom object handed to the worker factory. A failed or cancelled run deletes
 * the publication held by the process data; a failure also pushes a red bold error message, and
 * completion pushes the publication ID when it is positive.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
  public  class PubFromEctdWorkerLogic : WorkerProcessBaseLogic
    {
        /// <summary>
        /// Create Pub From eCTD Worker
        /// </summary>
        [Dependency]
        public Func<ICustomObject, PubFromEctdWorker> CreatePubFromEctdWorker { set; get; }

        /// <summary>
        /// Publication Service
        /// </summary>
        [Dependency]
        public Func<PublicationLogic> CreatePublicationLogic { set; get; }

        [Dependency]
        public Func<IVolume> CreateVolumeService { set; get; }

        /// <summary>
        /// Publication Explorer Service
        /// </summary>
        private IPublicationExplorerLogic _publicationExplorer;

        /// <summary>
        /// Create Publication Explorer Service Methods
        /// </summary>
        [Dependency]
        public Func<IPublicationExplorerLogic> GetPublicationExplorerService { set; get; }

        /// <summary>
        /// Publication Explorer Service
        /// </summary>
        protected IPublicationExplorerLogic PublicationExplorerService
        {
            // Resolved once on the first read and reused. It is null when the factory is not
            // injected, in which case the save call throws.
            get
            {
                if (_publicationExplorer == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorer = GetPublicationExplorerService.Invoke();
                }
                return _publicationExplorer;
            }
        }

        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            // Other model types yield null. There is no try block here, so errors from
            // initialising or saving propagate as they are.
            if (model is PubFromEctdWorkerModel objectModel)
            {
                ICustomObject customObject = await PublicationLogic().InitDataPublication(objectModel.PublicationModel);
                // Emptying the root's children means the publication is saved with no nodes under
                // its root.
                customObject.Publication.RootNode.ChildNodes.Clear();
                //Save Publication To DB
                PublicationResultType publicationResultType = await PublicationExplorerService.SavePublication(customObject, cancelToken);
                // The worker gets the saved publication returned by the server, not the
                // initialised one.
                customObject.Publication = publicationResultType.DataFromServer;
                return CreatePubFromEctdWorker(customObject);
            }

            return null;
        }

        protected override void WorkerStatusChanged(WorkerProcessStatus status, IWorkerProcessData workerProcessData)
        {
            base.WorkerStatusChanged(status, workerProcessData);
            // Deletion follows the base handler and is skipped when the process data has no
            // publication.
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
            // Sends from this instance are serialized by locking on it.
            lock (this)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
                {
                    Message = "There was an error while importing this publication.",
                    MessageColor = ColorTranslator.ToHtml(Color.Red),
                    MessageStyle = FontStyle.Bold
                }, "PushToUser");
            }
        }

        protected override void CommonWorkFinishedProcess(IWorkerProcessData workerProcessData)
        {
            base.CommonWorkFinishedProcess(workerProcessData);
            // A missing publication or an ID of 0 or less suppresses the completion message.
            if (workerProcessData.Publication != null && workerProcessData.Publication.ID > 0)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
                {
                    ReturnData = workerProcessData.Publication.ID,
                }, "PushToUser");
            }
        }
    }

}
