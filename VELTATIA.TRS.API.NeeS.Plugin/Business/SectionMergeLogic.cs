using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Server-side logic for merging and unmerging sections of a publication tree, resolved against
    /// the freshly loaded publication.
    /// </summary>
    public class SectionMergeLogic : PublicationBrowserLogic
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public SectionMergeLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor) { }

        [Dependency]
        public Func<IDocumentNode> CreateDocumentNode { get; set; }

        public async Task<bool> MergePublicationNodes(long publicationId, PublicationNodeModel selectedNode)
        {
            try
            {
                CancellationToken t = new CancellationToken();
                var publication = await this.GetPublicationLogicService.GetPublication(publicationId, true);
                // Only the node ID of the model is used; the node is looked up again in the loaded
                // tree, and more than one match throws from SingleOrDefault.
                var selected = selectedNode == null ? null : PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { selectedNode.ID }, t).SingleOrDefault();
                // A null model or an ID not found in the tree reports false instead of throwing.
                if (selected == null) return false;
                return await Task.FromResult(PublicationBrowserService.MergeNodes(selected));
            } catch(Exception ex)
            {
                // Errors are logged and rethrown, so the caller still sees the failure.
                Log.Error($"MergePublicationNodes throw error: ",ex);
                throw;
            }
        }

        /// <summary>
        /// Undoes a merge on the node matching the model's ID; returns false when no such node
        /// exists, otherwise true.
        /// </summary>
        public async Task<bool> CancelMerge(long publicationId, PublicationNodeModel publicationNode)
        {
            try
            {
                CancellationToken t = new CancellationToken();
                var publication = await this.GetPublicationLogicService.GetPublication(publicationId, true);
                var selected = publicationNode == null ? null : PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { publicationNode.ID }, t).SingleOrDefault();
                if (selected == null) return false;

                PublicationBrowserService.CancelMerge(selected);

                return await Task.FromResult(true);
            } catch(Exception ex)
            {
                Log.Error($"CancelMerge throw error: ",ex);
                throw;
            }
            
        }
    }
}
