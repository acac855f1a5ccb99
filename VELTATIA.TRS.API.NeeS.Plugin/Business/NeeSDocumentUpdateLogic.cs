/*
 * Prepares a document update for selected publication nodes and keeps the list of nodes to update
 * in a cache between requests. CheckForDocument loads the current user's publication and narrows
 * it to the selected nodes. It then asks the update logic which nodes need new DMS files, stores
 * that node-to-file table through CacheDmsFiles, and returns the key with a summary of each node.
 * GetCachedUpdatingNodes and RemoveCachedUpdatingNodes later read and delete the table by that
 * key. All three cache methods open the cache manager for the logged-in user under this class's
 * full name.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class NeeSDocumentUpdateLogic: BaseNeeSLogic
    {
        /// <summary>
        /// Format placeholders are the user name and a UTC timestamp.
        /// </summary>
        private const string DmsCacheKey = "DmsCached_{0}_{1}";

        private IUpdateDocumentLogic _updateDocumentLogic;
        private IPublicationBrowserLogic _publicationBrowserService;

        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        [Dependency]
        public Func<IUpdateDocumentLogic> GetUpdateDocumentLogic { get; set; }
        /// <summary>
        /// Resolved once from the factory on first read. Unlike the browser service below it has no
        /// setter, but both are lazy.
        /// </summary>
        protected IUpdateDocumentLogic UpdateDocumentLogic
        {
            get
            {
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

        [Dependency]
        public Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }

        /// <summary>
        /// The returned model carries the cache key (when there are nodes to update) and one entry
        /// per node, and it must be used with the same logged-in user for later cache lookups.
        /// </summary>
        public async Task<UpdateDocumentProcessModel> CheckForDocument(UpdateDocumentWorkerModel updateDocumentsModel, CancellationToken cancelToken)
        {
            UpdateDocumentProcessModel rs = new UpdateDocumentProcessModel();

            string user = GetServiceHelper().LoginService.User.Name;
            IPublication pub = await PublicationLogic().GetPublication(user, updateDocumentsModel.publicationId, true);
            IList<IPubNode> existingNodes = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, updateDocumentsModel.selectedNodes, cancelToken);
            // The table maps each IPubNode to its new DMS file, as selected by documentUpdateType.
            Hashtable updateNodeDmsFile = UpdateDocumentLogic.GetNodesToUpdate(existingNodes, updateDocumentsModel.documentUpdateType);
            // When nothing needs updating, nothing is cached and cachedKey stays unset.
            if (updateNodeDmsFile.Count > 0)
            {
                string cachedKey = CacheDmsFiles(updateNodeDmsFile);
                rs.cachedKey = cachedKey;
            }
            
            // Hashtable enumeration order is not defined, so the nodes in the result follow no set
            // order.
            foreach (IPubNode node in updateNodeDmsFile.Keys)
            {
                UpdateDocumentNodeModel n = new UpdateDocumentNodeModel(node.ID, node.Name);
                // The as cast gives null if a value is not a DmsFile.
                VELTATIA.TRS.WCF.DMS.Domain.DmsFile f = updateNodeDmsFile[node] as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                if (updateDocumentsModel.documentUpdateType == DocumentUpdateTypes.PDFRendition)
                {
                    IDocument doc = node.GetDocument();
                    // When HasContentType reports false for the content type of the node's current
                    // rendition, that content type is recorded as MissingExtension.
                    if (!CreateDmsHelperUtilities().HasContentType(f, doc.DmsRendition.ContentType))
                    {
                        n.MissingExtension = doc.DmsRendition.ContentType;
                    }
                }
                rs.nodes.Add(n);
            }
            return rs;
        }

        public string GenerateUpdateDocumentCacheKey(string user)
        {
            // Seven fractional digits give 100-nanosecond resolution, so keys from one user differ
            // unless two are made within the same tick.
            string date = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffff");
            return string.Format(DmsCacheKey, user, date);
        }

        public Hashtable GetCachedUpdatingNodes(string key)
        {
            string user = GetServiceHelper().LoginService.User.Name;
            // The as cast yields null when the stored value is not a Hashtable.
            return GetCacheFactory().GetCacheManager(user, typeof(NeeSDocumentUpdateLogic).FullName).GetData(key) as Hashtable;
        }

        public string CacheDmsFiles(Hashtable hashTable)
        {
            string user = GetServiceHelper().LoginService.User.Name;
            ICacheManager pomMgr = GetCacheFactory().GetCacheManager(user, typeof(NeeSDocumentUpdateLogic).FullName);

            string key = GenerateUpdateDocumentCacheKey(user);
            // The table is stored under the new key in the user-scoped cache, and
            // RemoveCachedUpdatingNodes is the matching call that deletes it.
            pomMgr.AddOrUpdatePermanently(key, hashTable);

            return key;
        }

        public void RemoveCachedUpdatingNodes(string key)
        {
            string user = GetServiceHelper().LoginService.User.Name;
            // Must use the same user and cache name as CacheDmsFiles, or the key is looked up in a
            // different cache.
            GetCacheFactory().GetCacheManager(user, typeof(NeeSDocumentUpdateLogic).FullName).RemoveData(key);
        }
    }
}
