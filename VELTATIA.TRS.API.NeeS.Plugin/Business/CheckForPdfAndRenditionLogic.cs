/*
 * Checks a publication for document nodes that have no PDF rendition. CheckHasPdfNoContent loads
 * the publication, using the cache when the request asks for it, and may narrow the search to one
 * node. It then hands that node, or null, to CreateNotPdfRendition, which flattens the chosen
 * subtree and returns on the first node that fails. The logic and browser services are built from
 * injected factories on first use and then kept for the life of the instance.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Reports whether any document node in a publication, or under one selected node, lacks a PDF
    /// rendition.
    /// </summary>
    public class CheckForPdfAndRenditionLogic : BaseNeeSLogic
    {
        /// <summary>
        /// Backing field for GetPublicationLogicService; it stays null until that property is read
        /// with a factory set.
        /// </summary>
        private PublicationLogic _publicationLogic;
        private IPublicationBrowserLogic _publicationBrowserService;

        [Dependency]
        public Func<PubDmsHelper> CreatePubDmsHelper { get; set; }

        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }
        /// <summary>
        /// Calls the factory once and reuses the result afterwards; returns null while
        /// PublicationLogic is not injected.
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
        /// Same lazy pattern as GetPublicationLogicService: the first read with a factory present
        /// creates the service, and later reads return the same object.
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

        public async Task<bool> CheckHasPdfNoContent(CheckPdfForRenditionModel request, CancellationToken cancellationToken)
        {
            // Looks up the user by name. The resulting object is not used further in this method.
            var secuName = GetServiceHelper().LoginService.User.Name;
            var secuObj = GetSecurityObject(UserGroupType.SecuType, secuName);

            var pub = await GetPublicationLogicService.GetPublication(request.PubId, request.UseCache);
            IPubNode selectedNode;
            // A SelectedNodeId of 0 means the whole publication. SingleOrDefault throws if the
            // filter matches more than one node.
            if (request.SelectedNodeId != 0)
            {
                // Only one ID is passed, so normally at most one node matches; when none does,
                // SingleOrDefault gives null, and CreateNotPdfRendition then scans the whole
                // publication.
                selectedNode = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { request.SelectedNodeId}, cancellationToken).SingleOrDefault();
            }
            else
            {
                selectedNode = null;
            }
            

            return await CreateNotPdfRendition(pub, selectedNode);
        }

        /// <summary>
        /// Returns true at the first document node that has no document, no file, or no PDF content
        /// type. Otherwise returns false. Linked documents count only when they have a document.
        /// </summary>
        public async Task<bool> CreateNotPdfRendition(IPublication publication, IPubNode selectedNode)
        {
            bool hasEmptyRendition = false;
            ArrayList ar = null;
            // A null selection starts the flattening at the root node, so every node in the
            // publication is checked; otherwise only the selected node's flattened subtree is
            // checked.
            if (selectedNode == null)
            {
                ar = ((IOutlineNode)publication.RootNode).GetFlatNodes();
            }
            else
            {
                ar = ((IOutlineNode)selectedNode).GetFlatNodes();
            }

            // Each ArrayList entry is cast to IPubNode by the foreach, so an entry of any other
            // type throws InvalidCastException.
            foreach (IPubNode pubNode in ar)
            {
                // Folders and every other node type are skipped without any checks.
                bool isRenditionNode = pubNode.NodeType == Common.Data.Interface.Enums.NodeType.Document || (pubNode.NodeType == Common.Data.Interface.Enums.NodeType.LinkedDocument && pubNode.Document != null);
                if (isRenditionNode)
                {
                    IDocument doc = pubNode.GetDocument();
                    if (doc != null)
                    {
                        var dmsFile = doc.GetDmsFile();
                        if (dmsFile != null)
                        {
                            // A null or empty content type means no PDF content was found for this
                            // node's rendition together with its DMS file, and that counts as a
                            // missing rendition.
                            var location = CreatePubDmsHelper().GetPDFContentType(pubNode.DmsRendition, dmsFile);
                            if (string.IsNullOrEmpty(location) && !hasEmptyRendition)
                            {
                                hasEmptyRendition = true;
                                return await Task.FromResult(true);
                            }
                        }
                        else
                        {
                            if (!hasEmptyRendition)
                            {
                                hasEmptyRendition = true;
                                return await Task.FromResult(true);
                            }
                        }
                    }
                    else
                    {
                        if (!hasEmptyRendition)
                        {
                            hasEmptyRendition = true;
                            return await Task.FromResult(true);
                        }
                    }
                }
            }   
            // Reached only when every qualifying node passed all three checks, which includes a
            // subtree with no qualifying nodes at all.
            return await Task.FromResult(false); ;
        }
    }
}
