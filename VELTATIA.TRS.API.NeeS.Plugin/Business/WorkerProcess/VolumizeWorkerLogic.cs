/*
 * Creates a worker that splits a publication into volumes. It loads the publication named by the
 * model's volumize settings and initializes an injected VolumizeWorker with the node level and the
 * volume options, passing false as the last argument. A null model yields null, which
 * StartWorkerProcess reports as a worker that could not be found.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
    public class VolumizeWorkerLogic : WorkerProcessBaseLogic
    {
        IPublicationController _publicationController;

        [Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }
        protected IPublicationController PublicationController
        {
            get
            {
                // The controller is resolved once from its factory and then reused. It stays null
                // when no factory is injected.
                if (_publicationController == null && GetPublicationController != null)
                {
                    _publicationController = GetPublicationController();
                }
                return _publicationController;
            }
        }
        [Dependency]
        public Func<VolumizeWorker> CreateVolumizeWorker { get; set; }

        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            if (model == null)
            {
                return null;
            }
            // A non-null model that is not a VolumizeWorkerModel makes this dereference throw
            // NullReferenceException.
            var volumizeModel = (model as VolumizeWorkerModel).VolumizeModel;
            var publication = await PublicationLogic().GetPublication(volumizeModel.UserName, volumizeModel.PublicationId);

            // A new worker comes from the factory on each request and must be initialized before
            // it is returned.
            var volumeWorker = CreateVolumizeWorker();
            volumeWorker.Initialize(publication,
               volumizeModel.NodeLevel,
               volumizeModel.NonDiscardUserCreatedVolumes,
               volumizeModel.AutoCreateVolumeBreaks,
               volumizeModel.RenameLockedVolumes,
               false);
            return volumeWorker;
        }

    }
}
