/*
 * Finds which node of a publication holds a given DMS document version and content type, and
 * returns that node's ID or -1. IsDocumentBelongToPublication first tests the node the caller
 * names. If no node is named, or the named node exists but does not match, it looks up the DMS
 * document and collects the renditions of its versions that have the wanted content type. It then
 * walks the node tree with the recursive FindPubNodes to find nodes tied to those renditions. The
 * services it uses are resolved lazily from injected factory delegates and kept in private fields,
 * and Dispose leaves all five fields null.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Interface;
using log4net;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class LeafObject : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private PublicationLogic _publicationLogic;
        private IPublicationBrowserLogic _publicationBrowserService;
        private IDmsHelperUtilities _dmsHelperUtilities;
        private IDmsDocument _dmsDocumentService;
        private IDmsRendition _dmsRenditionService;

        [Dependency]
        public Func<PublicationLogic> GetPublicationLogic { get; set; }
        /// <summary>
        /// The first read calls the injected factory and keeps the result, so later reads share one
        /// instance. The setter lets a caller supply or clear it, and after clearing, the next read
        /// calls the factory again.
        /// </summary>
        public PublicationLogic PublicationLogicInstance
        {
            get
            {
                if (_publicationLogic == null && GetPublicationLogic != null)
                {
                    _publicationLogic = GetPublicationLogic();
                }
                return _publicationLogic;
            }
            set
            {
                _publicationLogic = value;
            }
        }

        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }
        /// <summary>
        /// Same lazy pattern as PublicationLogicInstance: resolved once from the factory,
        /// replaceable through the setter.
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
            set
            {
                _publicationBrowserService = value;
            }
        }

        [Dependency]
        public Func<IDmsHelperUtilities> GetDmsHelperUtilities { get; set; }
        /// <summary>
        /// Same lazy, settable pattern as the accessors above.
        /// </summary>
        public IDmsHelperUtilities DmsHelperUtilities
        {
            get
            {
                if (_dmsHelperUtilities == null && GetDmsHelperUtilities != null)
                {
                    _dmsHelperUtilities = GetDmsHelperUtilities();
                }
                return _dmsHelperUtilities;
            }
            set
            {
                _dmsHelperUtilities = value;
            }
        }

        [Dependency]
        public Func<IDmsDocument> GetDmsDocumentService { get; set; }
        /// <summary>
        /// Same lazy, settable pattern; Dispose disposes this instance.
        /// </summary>
        public IDmsDocument DmsDocumentService
        {
            get
            {
                if (_dmsDocumentService == null && GetDmsDocumentService != null)
                {
                    _dmsDocumentService = GetDmsDocumentService();
                }
                return _dmsDocumentService;
            }
            set
            {
                _dmsDocumentService = value;
            }
        }

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }
        /// <summary>
        /// Same lazy, settable pattern; Dispose disposes this instance.
        /// </summary>
        public IDmsRendition DmsRenditionService
        {
            get
            {
                if (_dmsRenditionService == null && GetDmsRenditionService != null)
                {
                    _dmsRenditionService = GetDmsRenditionService();
                }
                return _dmsRenditionService;
            }
            set
            {
                _dmsRenditionService = value;
            }
        }
        
        /// <summary>
        /// Returns the matching node's ID, or -1 when the publication, the named node, the DMS
        /// document or a rendition with the wanted content type cannot be found. A pubNodeId of 0
        /// skips the direct test and goes straight to the tree search.
        /// </summary>
        public async Task<long> IsDocumentBelongToPublication(long publicationKey, long pubNodeId, DmsVlmDoc dmsInfo, CancellationToken cancellationToken)
        {
            IPublication pub = await PublicationLogicInstance.GetPublication(publicationKey, true);
            if (pub == null)
            {
                return await Task.FromResult((long)-1);
            }
            IPubNode leaf = null;
            if (pubNodeId != 0)
            {
                // SingleOrDefault throws if the filter returns more than one node for the single
                // requested ID.
                leaf = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { pubNodeId }, cancellationToken).SingleOrDefault();
                if (leaf == null)
                {
                    // A named node that is not in the publication ends the call with -1, and no
                    // tree search is done.
                    return await Task.FromResult((long)-1);
                }
                
                IDmsRendition rend = DmsHelperUtilities.GetDmsRendition(leaf);
                if (rend != null)
                {
                    IDmsVersion dmsVersion = rend.Version;
                    if (dmsVersion != null)
                    {
                        IDmsDocument doc = dmsVersion.Document;
                        // The node's document must match on Dms, Volume and InitialID, and its
                        // version label must match the requested version.
                        if (doc != null && StringHelper.Equals(doc.Dms, dmsInfo.Dms, true, true, true)
                            && StringHelper.Equals(doc.Volume, dmsInfo.Volume, true, true, true)
                            && StringHelper.Equals(doc.InitialID, dmsInfo.InitialID, true, true, true)
                            && StringHelper.Equals(dmsVersion.VersionLabel, dmsInfo.Version, true, true, true))
                        {
                            // The content type may match either the node's own rendition or its
                            // PDF rendition.
                            if (StringHelper.Equals(rend.ContentType, dmsInfo.ContentType, true, true, true) || StringHelper.Equals(rend.PdfDmsRendition?.ContentType, dmsInfo.ContentType, true, true, true))
                            {
                                IPublication publication = leaf.Publication;
                                // The node must belong to the requested publication before its ID
                                // is returned.
                                if (publication != null && publication.ID == publicationKey)
                                {
                                    return await Task.FromResult(leaf.ID);
                                }
                            }
                        }
                    }
                }
            }
            // Tree search: load the DMS document by its identity, then look for nodes that use any
            // of its renditions.
            IDmsDocument dmsDoc = DmsDocumentService.CreateDmsDocument().GetDmsDocumentByContent(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialID);
            if (dmsDoc == null)
            {
                return await Task.FromResult((long)-1);
            }

            ArrayList arr = new ArrayList();
            // Each version adds at most one rendition, the one with the requested content type.
            // Versions without such a rendition are skipped.
            foreach (IDmsVersion dmsVersion in dmsDoc.DmsVersions)
            {
                IDmsRendition rend = DmsRenditionService.CreateDmsRendition().GetByVersionWithContentType(dmsVersion.ID, dmsInfo.ContentType);
                if (rend != null)
                {
                    arr.Add(rend);
                }
            }
            if (arr.Count == 0)
            {
                return await Task.FromResult((long)-1);
            }
            IDmsRendition[] dmsRends = arr.ToArray(typeof(IDmsRendition)) as IDmsRendition[];
            // Only the children of the root are searched. If the cast fails, it yields null, which
            // FindPubNodes treats as an empty tree and which ends in -1.
            PubNodeCollection nodes = pub.RootNode.ChildNodes as PubNodeCollection;
            // FindPubNodes returns nodes in pre-order (parent before children), so the first node
            // in that order that meets both checks below wins.
            foreach (IPubNode node in FindPubNodes(nodes, dmsRends))
            {
                IDmsRendition nodeRend = DmsHelperUtilities.GetDmsRendition(node);
                if (nodeRend != null)
                {
                    IDmsVersion dmsVersion = nodeRend.Version;
                    if (dmsVersion != null)
                    {
                        string version = dmsVersion.VersionLabel;
                        // Here the PDF rendition's content type takes precedence when one exists.
                        // The direct test above accepts either content type.
                        string contentType = nodeRend.PdfDmsRendition == null ? nodeRend.ContentType : nodeRend.PdfDmsRendition.ContentType;
                        if (StringHelper.Equals(version, dmsInfo.Version, true, true, true) && StringHelper.Equals(contentType, dmsInfo.ContentType, true, true, true))
                        {
                            leaf = node;
                            break;
                        }
                    }
                }
            }
            return await Task.FromResult(leaf != null ? leaf.ID : -1);
        }

        /// <summary>
        /// Disposes the publication, document and rendition services and clears them. The browser
        /// service and helper references are only cleared. base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (PublicationLogicInstance != null)
            {
                PublicationLogicInstance.Dispose();
                PublicationLogicInstance = null;
            }
            
            if (DmsDocumentService != null)
            {
                DmsDocumentService.Dispose();
                DmsDocumentService = null;
            }
            if (DmsRenditionService != null)
            {
                DmsRenditionService.Dispose();
                DmsRenditionService = null;
            }
            PublicationBrowserService = null;
            DmsHelperUtilities = null;
            base.Dispose();
        }

        /// <summary>
        /// Example: if a node's rendition belongs to a version whose renditions have IDs 10 and 11,
        /// and rends holds ID 10, that node is returned. Null or empty input returns an empty
        /// array.
        /// </summary>
        private IPubNode[] FindPubNodes(PubNodeCollection nodes, IDmsRendition[] rends)
        {
            ArrayList arr = new ArrayList();
            if (nodes == null || nodes.Count == 0 || rends == null || rends.Length == 0)
            {
                return arr.ToArray(typeof(IPubNode)) as IPubNode[];
            }
            foreach (IPubNode node in nodes)
            {
                IDmsRendition rend = DmsHelperUtilities.GetDmsRendition(node);
                if (rend != null)
                {
                    IDmsVersion dmsVersion = rend.Version;
                    if (dmsVersion != null)
                    {
                        foreach (IDmsRendition child in dmsVersion.DmsRenditions)
                        {
                            foreach (IDmsRendition rend2 in rends)
                            {
                                // The Contains check keeps a node from being added twice when
                                // several of its version's renditions match.
                                if (child.ID == rend2.ID && !arr.Contains(node))
                                {
                                    arr.Add(node);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a version, only the node's own rendition ID is compared.
                        foreach (IDmsRendition rend2 in rends)
                        {
                            if (rend.ID == rend2.ID && !arr.Contains(node))
                            {
                                arr.Add(node);
                            }
                        }
                    }
                }
                // Children are searched whether or not their parent matched, and their results
                // follow the parent.
                arr.AddRange(FindPubNodes(node.ChildNodes as PubNodeCollection, rends));
            }
            return arr.ToArray(typeof(IPubNode)) as IPubNode[];
        }
    }
}
