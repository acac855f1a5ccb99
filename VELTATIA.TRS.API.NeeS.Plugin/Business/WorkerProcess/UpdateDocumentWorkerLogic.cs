/*
 * Creates a worker that updates DMS documents for chosen publication nodes. The node-to-file map
 * is read from a cache under the model's cachedKey. On a cache miss it is computed: load the
 * publication for the current user, filter its nodes to the selected ones, then ask the update
 * logic which files need updating for the requested update type. The worker's postProcess callback
 * clears that cache entry. Injected services are resolved lazily through factory properties.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
    public class UpdateDocumentWorkerLogic : WorkerProcessBaseLogic
    {
        IUpdateDocumentLogic _updateDocumentLogic;
        IPublicationBrowserLogic _publicationBrowserService;

        [Dependency]
        public Func<Hashtable, Pub.Framework.Interface.Enums.DocumentUpdateTypes, bool, UpdateDocumentWorker> CreateUpdateWorker { get; set; }
        [Dependency]
        public Func<NeeSDocumentUpdateLogic> GetNeeSDocumentUpdateLogic { get; set; }
        [Dependency]
        public Func<IUpdateDocumentLogic> GetUpdateDocumentLogic { get; set; }
        protected IUpdateDocumentLogic UpdateDocumentLogic
        {
            get
            {
                // The factory is called at most once and its result is reused. If no factory was
                // injected, the property returns null.
                if (_updateDocumentLogic == null && GetUpdateDocumentLogic != null)
                {
                    _updateDocumentLogic = GetUpdateDocumentLogic();
                }
                return _updateDocumentLogic;
            }
        }
        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }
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

        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            Hashtable listNodes = null;
            IWorkerProcess workerProcess = null;
            try
            {
                // A model of another type yields null here, and the next member access throws. The
                // exception is rethrown by the catch below.
                var updateDocumentsModel = model as UpdateDocumentWorkerModel;

                // A cache hit skips loading the publication and computing the file list.
                listNodes = GetNeeSDocumentUpdateLogic().GetCachedUpdatingNodes(updateDocumentsModel.cachedKey);
                if (listNodes == null)
                {
                    // On a cache miss the publication is loaded as the logged-in user, while a
                    // cache hit never consults the user.
                    var userName = GetServiceHelper().LoginService.User.Name;
                    var publication = await PublicationLogic().GetPublication(userName, updateDocumentsModel.publicationId);
                    // Filtering starts from the root's children, so the root node itself is never
                    // a candidate. The token lets a long filter stop early.
                    IList<IPubNode> nodeList = PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, updateDocumentsModel.selectedNodes, cancelToken);
                    listNodes = UpdateDocumentLogic.GetDmsFilesToUpdate(nodeList, updateDocumentsModel.documentUpdateType);
                }

                workerProcess = CreateUpdateWorker(listNodes, updateDocumentsModel.documentUpdateType, updateDocumentsModel.forceToProcess);
                ((UpdateDocumentWorker)workerProcess).postProcess = () =>
                {
                    // The cache entry is removed inside the loop over the map's keys, so it is
                    // cleared only when the map has at least one entry. With an empty map the
                    // entry stays cached.
                    foreach (IPubNode node in listNodes.Keys)
                    {
                        GetNeeSDocumentUpdateLogic().RemoveCachedUpdatingNodes(updateDocumentsModel.cachedKey);
                    }
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return workerProcess;
        }

    }
}
