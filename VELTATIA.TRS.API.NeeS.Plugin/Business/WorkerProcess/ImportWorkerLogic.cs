/*
 * Turns an ImportWorkerModel into an ImportWorker and reacts to that worker's lifecycle. Import
 * details are gathered from the publication model, and the resulting publication is saved to the
 * database through the publication explorer service. The saved copy then replaces the one on the
 * custom object before the worker is built from it. Because the publication exists in the database
 * before the worker starts, a failed or cancelled run deletes it; a failure also pushes a red bold
 * error message, and a finished run pushes the publication ID.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
  public  class ImportWorkerLogic : WorkerProcessBaseLogic
    {
        /// <summary>
        /// Publication Import Service
        /// </summary>
        private PublicationImportLogic _publicationImportLogicService;

        /// <summary>
        /// Create Import Logic Methods
        /// </summary>
        [Dependency]
        public Func<PublicationImportLogic> GetPublicationImportLogicService { set; get; }

        /// <summary>
        /// Publication Import Service
        /// </summary>
        protected PublicationImportLogic PublicationImportLogicService
        {
            // Resolved lazily and cached. CreateWorkerProcess calls the factory directly instead,
            // so it gets a fresh instance each time.
            get
            {
                if (_publicationImportLogicService == null && GetPublicationImportLogicService != null)
                {
                    _publicationImportLogicService = GetPublicationImportLogicService.Invoke();
                }
                return _publicationImportLogicService;
            }
        }

        /// <summary>
        /// Publication Explorer Service
        /// </summary>
        private IPublicationExplorerLogic _publicationExplorerService;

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
            // Resolved on the first read and kept; null while the factory is not injected.
            get
            {
                if (_publicationExplorerService == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorerService = GetPublicationExplorerService.Invoke();
                }
                return _publicationExplorerService;
            }
        }
        [Dependency]
        public Func<ICustomObject, ImportWorker> CreateImportWorker { set; get; }

        [Dependency]
        public Func<PublicationLogic> CreatePublicationLogic { set; get; }
        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            // Returns null for any other model type.
            if (model is ImportWorkerModel objectModel)
            {
                try
                {
                    //Get Import Information
                    ICustomObject customObject = await GetPublicationImportLogicService.Invoke().GetImportInfomation(objectModel.PublicationModel);
                    //Save Publication To DB
                    PublicationResultType publicationResultType = await PublicationExplorerService.SavePublication(customObject, cancelToken);
                    // The server's result replaces the unsaved publication, so the worker is built
                    // around the persisted object, including whatever the save assigned to it.
                    customObject.Publication = publicationResultType.DataFromServer;
                    return CreateImportWorker(customObject);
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
            // Only Failed and Cancelled trigger the delete, which runs after the base handler; a
            // null publication is skipped.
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
            // Locking on the instance serializes message sends from this object.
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
            // With no publication on the process data, nothing is pushed to the client.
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
