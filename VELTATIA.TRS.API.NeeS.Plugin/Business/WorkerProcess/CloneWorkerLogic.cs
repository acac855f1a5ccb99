/*
 * Builds an ICloneWorker for an existing publication from a CloneWorkerModel and reacts to the
 * worker's lifecycle. The publication is loaded through a PublicationLogic that this instance
 * resolves once and keeps, then passed with the MigrateVlm flag to the injected factory. A failed
 * or cancelled run deletes the publication held by the process data. A failure also pushes a red
 * bold error message to the client connection, and a finished run pushes the publication ID when
 * there is one.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
    public class CloneWorkerLogic : WorkerProcessBaseLogic
    {
        /// <summary>
        /// Get CloneWorker
        /// </summary>
        [Dependency]
        public Func<IPublication, bool, ICloneWorker> GetCloneWorker { set; get; }
        /// <summary>
        /// Get Publication Logic
        /// </summary>
        [Dependency]
        public Func<PublicationLogic> PublicationLogic { set; get; }

        private PublicationLogic _publicationLogic;

        /// <summary>
        ///  Publication service
        /// </summary>
        public PublicationLogic GetPublicationLogicService
        {
            // Calls the factory only on the first read, then returns the cached instance; it is
            // null if the factory was not injected.
            get
            {
                if (_publicationLogic == null && PublicationLogic != null)
                {
                    _publicationLogic = PublicationLogic.Invoke();
                }
                return _publicationLogic;
            }
        }
        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            // Any other model type yields null, not an exception.
            if (model is CloneWorkerModel objectModel)
            {
                try
                {
                    // A load failure propagates to the caller, and no worker is created.
                    IPublication publication = await GetPublicationLogicService.GetPublication(objectModel.PubId, true);
                    return GetCloneWorker(publication, objectModel.MigrateVlm);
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
            // Sends from this instance are serialized by locking on it.
            lock (this)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
                {
                    Message = "There was an error while importing this publication.",
                    MessageColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Red),
                    MessageStyle = System.Drawing.FontStyle.Bold
                }, "PushToUser");
            }
        }

        protected override void CommonWorkFinishedProcess(IWorkerProcessData workerProcessData)
        {
            base.CommonWorkFinishedProcess(workerProcessData);
            // No message is sent when the process data holds no publication, so the client
            // receives no ID in that case.
            if (workerProcessData.Publication != null)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
                {
                    ReturnData = workerProcessData.Publication.ID,
                }, "PushToUser");
            }
        }
    }

}
