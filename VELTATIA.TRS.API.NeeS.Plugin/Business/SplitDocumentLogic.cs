using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Drives the split-document dialog: loads split candidates, saves the split and redirects
    /// hyperlinks to the new parts.
    /// </summary>
    public class SplitDocumentLogic : BaseNeeSLogic
    {
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ISplitDocumentLogic> GetSplitDocumentLogic { get; set; }

        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        [Dependency]
        public Func<LM_HyperLinkCollection> CreateLM_HyperLinkCollection { get; set; }

        [Dependency]
        public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        public SplitDocumentLogic() : base() { }

        /// <summary>
        /// Failures are not thrown; they come back as a single-entry list holding a
        /// DropMenuLoadSplitDocumentPageNumberResult name, so callers must check for those values.
        /// </summary>
        public async Task<List<string>> LoadSplitDocumentByPageNumber(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            List<string> dict = new List<string>();

            var pubLogic = PublicationLogic();
            var publicationBrowserService = GetPublicationBrowserService();

            try
            {
                var publication = await pubLogic.GetPublication(publicationId, true);
                var selected = publicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
                dict = GetSplitDocumentLogic().LoadSplitDocumentByPageNumber(selected);
                return dict;
            }
            catch (System.Runtime.InteropServices.COMException x)
            {
                // A COM error whose message carries this access-denied text is reported separately
                // from other COM errors.
                if(StringHelper.StringContain(x.Message, "Description = Access denied."))
                {
                    dict.Add(DropMenuLoadSplitDocumentPageNumberResult.AdobeAccessDenied.ToString());
                    return dict;
                }
                dict.Add(DropMenuLoadSplitDocumentPageNumberResult.AdobeException.ToString());
                return dict;
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred in the constructor for the Split Document Dialog.", ex);
                dict.Add(DropMenuLoadSplitDocumentPageNumberResult.Exception.ToString());
                return dict;
            }

        }

        /// <summary>
        /// Returns the bookmark tree as node models; an empty top level yields
        /// CannotSplitBookmarkNoSubBookmark rather than Success.
        /// </summary>
        public async Task<SplitBookmarkModel> LoadSplitDocumentByBookmark(long publicationId, long selectedNodeId, CancellationToken cancellationToken)
        {
            SplitBookmarkModel dict = new SplitBookmarkModel();

            var pubLogic = PublicationLogic();
            var publicationBrowserService = GetPublicationBrowserService();
            List<PublicationNodeModel> newList = new List<PublicationNodeModel>();
            try
            {
                var publication = await pubLogic.GetPublication(publicationId, true);
                var selected = publicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();

                int Id = 0;
                int fromPage = 0, toPage = 0;
                // fromPage and toPage are filled by the call and bound which bookmark targets are
                // splittable.
                var bookmarks = GetSplitDocumentLogic().LoadSplitDocumentByBookmark(selected, ref fromPage, ref toPage);
                // Id starts at 0 and is shared across recursion, so every bookmark gets an ID of
                // at least 1.
                GetBookmarks(bookmarks, null, ref newList, ref Id, fromPage, toPage);
                if(newList.Count == 0)
                {
                    dict.Status = DropMenuLoadSplitDocumentBookmarkResult.CannotSplitBookmarkNoSubBookmark;
                    return dict;
                   
                } else
                {
                    dict.Status = DropMenuLoadSplitDocumentBookmarkResult.Success;
                    dict.Bookmarks = newList;
                    return dict;

                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while splitting bookmark node.", ex);
                dict.Status = DropMenuLoadSplitDocumentBookmarkResult.Exception;
                return dict;
            }
        }

        /// <summary>
        /// Any failure is logged and returns an empty list, indistinguishable from having no split
        /// pages.
        /// </summary>
        public async Task<List<int>> GetPageNumbersToSplitAutoBookmark(long publicationId, long selectedNodeId, int numPages, 
            bool isClosest, 
            bool isClosestUnder, 
            bool isClosestUnderThreshold, 
            CancellationToken cancellationToken)
        {
            var pubLogic = PublicationLogic();
            var publicationBrowserService = GetPublicationBrowserService();
            try
            {
                var publication = await pubLogic.GetPublication(publicationId, true);
                var selected = publicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();

                int fromPage = 0, toPage = 0;
                var bookmarks = GetSplitDocumentLogic().LoadSplitDocumentByBookmark(selected, ref fromPage, ref toPage);

                return GetSplitDocumentLogic().GetPageNumbersToSplitAutoBookmark(publication, bookmarks, fromPage, toPage, numPages, isClosest, isClosestUnder, isClosestUnderThreshold);
            }
            catch (Exception ex)
            {
                Log.Error("Error while splitting bookmark node.", ex);
                return new List<int>();
            }
        }

        /// <summary>
        /// Builds the node-model tree from bookmarks depth-first; top-level bookmarks go to
        /// newList, children under their parent's model. Id is incremented once per call, so
        /// siblings at one level share an ID.
        /// </summary>
        public void GetBookmarks(PubBookmarkCollection bookmarks, PublicationNodeModel node, ref List<PublicationNodeModel> newList, ref int Id, int fromPage, int toPage)
        {
            Id++;
            foreach (IPubBookmark bookmark in bookmarks)
            {
                PublicationNodeModel bm = new PublicationNodeModel();
                bm.Name = bookmark.Title;
                bm.NodeType = NodeType.Document;
                bm.ID = Id;
                int destPage = 0;
                if (bookmark.Action != null && bookmark.ActionType == ActionType.GoTo)
                {
                    // The target page is taken as zero-based and shown one-based, e.g. a target of
                    // 4 becomes page 5.
                    destPage = (int)bookmark.Action.TargetPageNumber + 1;
                    bm.ModuleNum = destPage;
                    bm.Name = bm.Name + " - (" + destPage + ")";
                } else
                {
                    if (bookmark.Action == null || bookmark.ActionType == ActionType.NamedAction)
                    {
                        bm.Name = bm.Name + " - (Cannot split bookmark with no action associated)";
                    } else if(bookmark.ActionType.ToString().ToLower() == "gotor" || bookmark.ActionType.ToString().ToLower() == "launch")
                    {
                        bm.Name = bm.Name + " - (Cannot split bookmark with external destination)";
                    }
                    else
                    {
                        bm.Name = bm.Name + $" - (Cannot split bookmark action with type {bookmark.ActionType})";
                    }
                    // Unsplittable bookmarks reuse the merged flags to mark them as not
                    // selectable.
                    bm.IsMergedSubDocument = bm.IsMergedSection = true;
                }

                if (node != null)
                {
                    if (node.Nodes == null)
                    {
                        node.Nodes = new List<PublicationNodeModel>();
                    }
                    node.Nodes.Add(bm);
                }
                else
                {
                    newList.Add(bm);
                }
                // A bookmark without a GoTo action keeps destPage 0, so it is also flagged here
                // unless fromPage is 0 or less. A target outside the document's page range is
                // flagged as well.
                if (destPage < fromPage || destPage > toPage)
                {
                    bm.IsMergedSubDocument = bm.IsMergedSection = true;
                }
                // The recursive call passes null as the list reference only via node, so children
                // are attached to bm, never to newList.
                GetBookmarks((PubBookmarkCollection)bookmark.ChildCollection, bm, ref newList, ref Id, fromPage, toPage);
            }
        }
        public List<string> AddSplitPageNumber(string fromPages, string toPages, string pageText, List<SplitPageNumberModel> listPageNumber, CancellationToken cancellationToken)
        {
            return GetSplitDocumentLogic().AddSplitPageNumber(fromPages, toPages, pageText, listPageNumber.Select(m => m.PageNumber).ToList());
        }

        /// <summary>
        /// Hyperlinks are updated only after the split is saved, because the redirect looks for the
        /// new split parts in the tree.
        /// </summary>
        public async Task<List<string>> SaveSplitDocument(long publicationId, long selectedNodeId, bool isByPages, bool isCheckNodeNumber, bool isUseBookmarkName, List<SplitPageNumberModel> listPageNumber, CancellationToken cancellationToken)
        {
            List<string> dict = new List<string>();
            var pubLogic = PublicationLogic();
            var publicationBrowserService = GetPublicationBrowserService();
            try
            {
                var publication = await pubLogic.GetPublication(publicationId, true);
                var selected = publicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
                // Page numbers and names are passed as two parallel lists taken in the same order
                // from listPageNumber.
                dict = GetSplitDocumentLogic().SaveSplitDocument(selected, isByPages, isCheckNodeNumber, isUseBookmarkName, listPageNumber.Select(m => m.PageNumber).ToList(), listPageNumber.Select(m => m.Name).ToList());
                UpdateHyperLinks(publication.RootNode, publication.RootNode, selected);
                return dict;
            }
            catch (Exception ex)
            {
                Log.Error("Error while splitting node.", ex);
                dict.Add(DropMenuSplitNodeResult.Exception.ToString());
                return dict;
            }
        }

        /// <summary>
        /// Walks all document nodes under srcPubNode and redirects related GoToR links whose target
        /// leaf is the node that was split. Non-document nodes are recursed into.
        /// </summary>
        private void UpdateHyperLinks(IPubNode rootPubNode, IPubNode srcPubNode, IPubNode selectedPubNode)
        {
            PubNodeCollection collection = srcPubNode.ChildNodes as PubNodeCollection;
            if (collection != null)
            {
                foreach (IPubNode item in collection)
                {
                    if (item.NodeType == NodeType.Document)
                    {
                        LM_HyperLinkCollection hyperlinks = CreateLM_HyperLinkCollection().VLMPubNodeLinkFactory(item) as LM_HyperLinkCollection;
                        if (hyperlinks != null && hyperlinks.Count > 0)
                        {
                            foreach (IHyperLink link in hyperlinks)
                            {
                                if (link.IsRelated(item.Publication))
                                {
                                    if (link.ActionType == ActionType.GoToR)
                                    {
                                        long targetPubNodeKey = link.GetTargetLeafKey(item);
                                        if (selectedPubNode.ID == targetPubNodeKey)
                                        {
                                            UpdateTargetLeafKeyforLinks(link, item, rootPubNode, selectedPubNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        UpdateHyperLinks(rootPubNode, item, selectedPubNode);
                    }
                }
            }
        }

        /// <summary>
        /// Collects split documents whose name starts with the selected node's name; a differently
        /// named document sharing that prefix would also match.
        /// </summary>
        private void GetRelatedPubNode(IPubNode srcPubNode, IPubNode selectedPubNode, PubNodeCollection savedPubNode)
        {
            PubNodeCollection collection = srcPubNode.ChildNodes as PubNodeCollection;
            if (collection != null)
            {
                foreach (IPubNode item in collection)
                {
                    if (item.NodeType == NodeType.Document)
                    {
                        if (item.Document.IsSplit && item.Name.StartsWith(selectedPubNode.Name))
                        {
                            savedPubNode.Add(item);
                        }
                    } else
                    {
                        GetRelatedPubNode(item, selectedPubNode, savedPubNode);
                    }
                }
            }

        }

        /// <summary>
        /// Reassigns the link to the first split part whose page range contains the link's target
        /// page, then stops. If no part matches, the link is left unchanged.
        /// </summary>
        private void UpdateTargetLeafKeyforLinks(IHyperLink hyperlink, IPubNode pubNode, IPubNode rootPubNode, IPubNode selectedPubNode)
        {
            PubNodeCollection savedPubNode = new();
            // The related parts are searched again from the root for every link.
            GetRelatedPubNode(rootPubNode, selectedPubNode, savedPubNode);

            for (int i = 0; i < savedPubNode.Count; i++)
            {
                IDocumentNode documentNode = savedPubNode[i] as IDocumentNode;
                if (hyperlink.Action.TargetPageNumber >= documentNode.Document.StartPage && hyperlink.Action.TargetPageNumber <= documentNode.Document.EndPage)
                {
                    // The stored link relation is updated and written to the database at once, one
                    // link at a time.
                    VlmLeafRelation relation = CreateVcmLeafRelation().SelectSingleRelation(hyperlink, pubNode);
                    relation.TargetLeafKey = documentNode.ID;
                    relation.UpdateDb();
                    break;
                }
            }
        }
    }
}
