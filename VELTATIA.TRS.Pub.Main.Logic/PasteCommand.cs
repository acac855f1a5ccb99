using Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using System.Linq;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// Suppose the children of selected nodes will be copied.
    /// </summary>
    public class PasteCommand : IPasteCommand
    {
        [Dependency]
        public Func<IVolume> CreateVolume { get; set; }


        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IPubNodeHelper> GetPubNodeHelper { get; set; }

        [Dependency]
        public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        [Dependency]
        public Func<VlmLinkFactory> GetVcmLinkFactory { get; set; }

        /// <summary>
        /// Paste the PubNodes to the taget node under the target Publication Module.
        /// </summary>
        /// <param name="coppiedNodeSorted">Copied PubNodes.</param>
        /// <param name="targetNode">Target PubNode.</param>
        /// <param name="publication">Target Publication.</param>
        public void PastePubDataObject(IList<IPubNode> coppiedNodeSorted, IPubNode targetNode, IPublication publication)
        {
            try
            {
                ArrayList copiedNodes = new ArrayList(coppiedNodeSorted.Count);
                copiedNodes.AddRange(coppiedNodeSorted.ToArray());

                ArrayList pastedNodeListSorted = new ArrayList();
                ArrayList copiedNodeListSorted = new ArrayList();
                ArrayList coppiedNodeListSorted = SortCopiedNodes(copiedNodes);

                IVolume targetVolume;
                PubNodeCollection targetCollect;
                IPubNode targetHandleNode;

                if (targetNode == null)
                {
                    targetHandleNode = publication.RootNode;
                    IPubNode lastNode = targetHandleNode.LastChildNode;
                    if (lastNode == targetHandleNode)
                        targetVolume = CreateVolume().CreateDefaultVolume(publication);
                    else
                        targetVolume = lastNode.Volume;
                }
                else
                {
                    targetHandleNode = targetNode;
                    targetVolume = targetNode.LastChildNode.Volume;
                }

                targetCollect = targetHandleNode.ChildNodes as PubNodeCollection;

                // Previously pasted node, used to order the following pasted nodes
                IPubNode previousPasted = null;

                //test for pasting non-sections to root
                bool isPastedNodeSection = (targetHandleNode.NodeType == NodeType.Section
                    && !(targetHandleNode.IsMergedSection())) || targetHandleNode == publication.RootNode;

                // Each pass removes at least the head entry; an entry whose subtree is walked
                // below removes every descendant it pastes, so the loop ends once all copied
                // entries are placed or skipped.
                while (coppiedNodeListSorted.Count > 0)
                {
                    IPubNode coppiedNode = (IPubNode)coppiedNodeListSorted[0];

                    IPubNode clonedNode = coppiedNode.Clone();
                    // Keep merged sections when the library document is pasted to the same publication
                    if (clonedNode.Document != null)
                    {
                        if (clonedNode.Document.MergeTarget > 0)
                        {
                            clonedNode.Document.MergeTarget = -1;
                        }
                    }

                    // The clone is used before this null check, so a null clone fails on the
                    // Document access above rather than being skipped here.
                    if(clonedNode == null || IsIllegalPaste(clonedNode, publication))
                    {
                        coppiedNodeListSorted.Remove(coppiedNode);
                        continue;
                    }

                    // When a descendant of this entry is itself in the copied list, only the entry
                    // is pasted here and its children arrive later as their own list entries;
                    // otherwise its whole cloned subtree is walked and saved.
                    bool hasChildNodeCopied = DoesHaveChildNodesCopied(coppiedNode, coppiedNodeListSorted);
                    // Finds the deepest already pasted ancestor; the index matches
                    // pastedNodeListSorted because both lists are appended in step.
                    int pIndex = GetIndexOfFirstParent(copiedNodeListSorted, coppiedNode);
                    if (pIndex == -1)
                    {
                        // Sorting takes pasting in the same parent into account
                        if (previousPasted == null && !isPastedNodeSection)
                        {
                            IPubNode nextNode = targetHandleNode.NextSibling;
                            // The pasted entry goes just after the target as a sibling: a target
                            // of 4 with a next sibling of 5 gives 4.5, and with no next sibling 5.
                            clonedNode.SortOrder = nextNode == null ? targetHandleNode.SortOrder + 1 : (targetHandleNode.SortOrder + nextNode.SortOrder) / 2.0f;
                        }
                        else if (previousPasted == null)
                        {
                            // Appends after the target's last child, or starts at 1 when the
                            // target has no children.
                            clonedNode.SortOrder = targetCollect.GetLast() == null ? 1 : targetCollect.GetLast().SortOrder + 1;
                        }
                        else
                        {
                            IPubNode previousNext = previousPasted.NextSibling;
                            // Later top-level entries follow the previous pasted one, halving the
                            // gap again: after 4.5 with next 5 this gives 4.75.
                            clonedNode.SortOrder = previousNext == null ? previousPasted.SortOrder + 1 : (previousPasted.SortOrder + previousNext.SortOrder) / 2.0f;
                        }

                        if (isPastedNodeSection)
                            targetCollect.Add(clonedNode);
                        else
                        {
                            // For a non-section target the entry joins the target's siblings, so
                            // targetCollect stays pointed at the sibling collection for later
                            // entries.
                            targetCollect = targetHandleNode.Siblings as PubNodeCollection;

                            //The child may be dropped in the first node, make sure to check on PubNode.Type
                            targetCollect.Add(clonedNode);
                        }
                        previousPasted = clonedNode;
                    }
                    else
                    {
                        PubNode parentNode = pastedNodeListSorted[pIndex] as PubNode;
                        targetCollect = parentNode.ChildNodes as PubNodeCollection;

                        // Children under a pasted parent are appended in list order after its last
                        // child, starting at 1.
                        if (parentNode.ChildNodes.Count > 0)
                        {
                            clonedNode.SortOrder = targetCollect.GetLast().SortOrder + 1;
                        }
                        else
                        {
                            clonedNode.SortOrder = 1;
                        }

                        targetCollect.Add(clonedNode);
                    }

                    IPubNode firstChild = clonedNode;
                    // Walks the cloned subtree in NextNode order, saving each legal node and
                    // dropping illegal ones from their parent, until the walk leaves the subtree
                    // of the first node.
                    while (!hasChildNodeCopied)
                    {
                        if (IsIllegalPaste(clonedNode, publication))
                        {
                            // The node is advanced before removal so the walk keeps its place once
                            // the node is detached.
                            IPubNode nextClonedNode = clonedNode;
                            clonedNode = clonedNode.NextNode;
                            coppiedNode = coppiedNode.NextNode;
                            // Descendants of the dropped node are skipped along with it.
                            while (clonedNode != null && nextClonedNode.HasChild(clonedNode))
                            {
                                clonedNode = clonedNode.NextNode;
                                coppiedNode = coppiedNode.NextNode;
                            }

                            PubNodeCollection siblings = nextClonedNode.Siblings as PubNodeCollection;

                            siblings.Remove(nextClonedNode);

                            // Stops at the end of the tree or at the first node outside the pasted
                            // subtree.
                            if (clonedNode == null || !firstChild.HasChild(clonedNode))
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (clonedNode.Document != null)
                            {
                                // Keep merged sections when the library document is pasted to the same publication
                                if (clonedNode.Document.MergeTarget > 0)
                                {
                                    clonedNode.Document.MergeTarget = -1;
                                }

                                // The document is saved before the node, so the node row can
                                // reference it.
                                clonedNode.Document.InsertDb();
                            }

                            clonedNode.Volume = targetVolume;
                            clonedNode.IsScaleDown = coppiedNode.IsScaleDown;
                            clonedNode.ShortTitle = coppiedNode.ShortTitle;
                            clonedNode.OutputMapping = coppiedNode.OutputMapping;

                            clonedNode.InsertDb();
                            // Moving the entry between lists keeps copiedNodeListSorted and
                            // pastedNodeListSorted aligned index by index for the relation cloning
                            // below.
                            coppiedNodeListSorted.Remove(coppiedNode);
                            copiedNodeListSorted.Add(coppiedNode);
                            pastedNodeListSorted.Add(clonedNode);

                            // The copied and cloned trees are stepped together, so both must have
                            // the same shape for the copied properties to land on the matching
                            // clone.
                            clonedNode = clonedNode.NextNode;
                            coppiedNode = coppiedNode.NextNode;
                            if (clonedNode == null || !firstChild.HasChild(clonedNode))
                            {
                                break;
                            }
                        }
                    }
                    
                    if (hasChildNodeCopied)
                    {
                        // The clone's children are cleared because they are pasted separately as
                        // their own copied entries.
                        clonedNode.ChildNodes.Clear();
                        if (clonedNode.Document != null)
                            clonedNode.Document.InsertDb();
                        clonedNode.Volume = targetVolume;
                        clonedNode.IsScaleDown = coppiedNode.IsScaleDown;
                        clonedNode.ShortTitle = coppiedNode.ShortTitle;
                        clonedNode.OutputMapping = coppiedNode.OutputMapping;
                        clonedNode.InsertDb();

                        coppiedNodeListSorted.Remove(coppiedNode);
                        copiedNodeListSorted.Add(coppiedNode);
                        pastedNodeListSorted.Add(clonedNode);
                    }
                }

                //--------------Added for leaf copying
                if (pastedNodeListSorted.Count > 0 && copiedNodeListSorted.Count == pastedNodeListSorted.Count)
                {
                    for (int i = 0; i < pastedNodeListSorted.Count; i++)
                    {
                        CloneLeafRelation((copiedNodeListSorted[i] as PubNode), (pastedNodeListSorted[i] as PubNode));

                    }
                }
                //----------------
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(String.Format("Publication Paste failed: {0}", ex.Message), "Publisher");
                // Rethrowing the caught object resets its stack trace to this line.
                throw ex;
            }
        }

        public bool IsIllegalPaste(IPubNode pubNode, IPublication publication)
        {            
            // Draft entries are rejected only when the publication outputs publishable drafts; in
            // other output types they are pasted.
            if (publication.PubOptions.OutputType == OutputType.PublishableDraft)
            {
                if (pubNode.NodeType == NodeType.Draft || pubNode.NodeType == NodeType.SubSupDraft)
                    return true;
            }

            if (pubNode.NodeType == NodeType.Archive)
                return true;

            if (pubNode.NodeType == NodeType.Attachment)
                return true;

            //for paste of posterity
            if (pubNode.NodeType == NodeType.Posterity)
                return true;

            return false;
        }

        public void CloneLeafRelation(PubNode orgNode, PubNode newNode)
        {
            // Links are recreated only between entries with a PDF rendition in the same
            // publication.
            if (orgNode == null || orgNode.PDFDmsRendition == null || newNode == null || newNode.PDFDmsRendition == null || 
                orgNode.Publication.ID != newNode.Publication.ID)
                return;

            // Clone hyperlinks
            foreach (IHyperLink hyperlink in GetVcmLinkFactory().GetHyperLinks(orgNode.PDFDmsRendition, orgNode.Publication, false))
            {
                // Create new link based on old one
                RelateNodes(hyperlink, orgNode, newNode);
            }

            // Clone bookmarks
            foreach (IBookmark bookmark in GetVcmLinkFactory().GetBookmarks(orgNode.PDFDmsRendition, orgNode.Publication, true))
            {
                // Create new link based on old one
                RelateNodes(bookmark, orgNode, newNode);
                // Only the direct children of each bookmark are related; deeper bookmark levels
                // are not walked here.
                CloneLeafRelationBookmark(orgNode, newNode, bookmark);
            }
        }

        public void CloneLeafRelationBookmark(IPubNode orgNode, IPubNode newNode, IBookmark parent)
        {
            foreach (IBookmark child in parent.Children)
            {
                RelateNodes(child, orgNode, newNode);
            }
        }

        public void RelateNodes(ILink link, IPubNode orgNode, IPubNode newNode)
        {
            // A key of zero or less means the link has no target leaf node.
            long targetNodeId = CreateVcmLeafRelation().GetTargetLeafNodeKey("VELVOVOPublisher", link.Type, link.ID, orgNode.ID);

            if (targetNodeId <= 0)
                return;
            
            IPubNode targetPubNode = GetPubNodeHelper().GetNode(targetNodeId);

            // Links whose target lies in another publication or has no rendition are not
            // recreated.
            if (targetPubNode == null || targetPubNode.DmsRendition == null || targetPubNode.Publication.ID != newNode.Publication.ID)
                return;
            
            // The new link points from the pasted node to the original target node, not to a
            // pasted copy of it.
            CreateVcmLeafRelation().Relate(link, newNode, targetPubNode);

        }
        
        /// <summary>
        /// Check whether the copy node has child nodes copied.
        /// </summary>
        /// <param name="copyNode">Copy node.</param>
        /// <param name="pubNodes">PubNode list.</param>
        /// <returns>Boolean indicates whether exists child copied nodes.</returns>
        public bool DoesHaveChildNodesCopied(IPubNode copyNode, ArrayList pubNodes)
        {
            bool doesHaveChildCopied = false;
            // An entry with no children cannot have a copied descendant, so the list scan is
            // skipped.
            if (copyNode.ChildNodes != null && copyNode.ChildNodes.Count > 0)
            {
                foreach (PubNode pubNode in pubNodes)
                {
                    if (copyNode.HasChild(pubNode))
                    {
                        doesHaveChildCopied = true;
                        break;
                    }
                }
            }

            return doesHaveChildCopied;
        }

        /// <summary>
        /// Get the index of parent node in the copied list.
        /// </summary>
        /// <param name="copiedNodes">Copied pubNode list.</param>
        /// <param name="copyNode">PubNode need to find parent.</param>
        /// <returns>Index of parent PubNode in copied PubNode List.</returns>
        public int GetIndexOfFirstParent(ArrayList copiedNodes, IPubNode copyNode)
        {
            int result = -1;
            PubNode lastPubNode = null;

            if (copiedNodes.Count > 0)
            {
                foreach (PubNode copiedNode in copiedNodes)
                {
                    // Among all copied ancestors the one with the greatest Level wins, which is
                    // the nearest one.
                    if (copyNode.HasParent(copiedNode))
                    {
                        if (lastPubNode == null)
                        {
                            lastPubNode = copiedNode;
                            // IndexOf returns the first equal entry, so duplicate entries in the
                            // list resolve to the earliest position.
                            result = copiedNodes.IndexOf(copiedNode);
                        }
                        else if (copiedNode.Level > lastPubNode.Level)
                        {
                            lastPubNode = copiedNode;
                            result = copiedNodes.IndexOf(copiedNode);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sort pubNode list by Level and SortOrder.
        /// 1, 1.1, 1.1.1, 1.2....  11, 12,13 
        /// </summary>
        /// <param name="pubNodes"> PubNode list need to be sorted.</param>
        /// <returns> Sorted PubNode list.</returns>
        public ArrayList SortCopiedNodes(ArrayList pubNodes)
        {
            ArrayList sortedCopiedNodes = new ArrayList();
            // Throws on an empty list, so callers must pass at least one node; the first node is
            // also removed from the caller's list.
            sortedCopiedNodes.Add((PubNode)pubNodes[0]);
            pubNodes.RemoveAt(0);

            //Sort copied nodes by level
            foreach (PubNode pubNode in pubNodes)
            {
                //The node needs to insert in the front of the list.
                if (pubNode.Level < ((PubNode)sortedCopiedNodes[0]).Level)
                {
                    // A node with a lower level than the current head becomes the new head without
                    // being compared by SortOrder.
                    sortedCopiedNodes.Insert(0, pubNode);
                    continue;
                }
                if (pubNode.Level > ((PubNode)sortedCopiedNodes[sortedCopiedNodes.Count - 1]).Level)
                {
                    // A deeper level than the current tail is appended directly.
                    sortedCopiedNodes.Add(pubNode);
                }
                else
                {
                    int index = 0;
                    foreach (PubNode sortedCopiedNode in sortedCopiedNodes)
                    {
                        // The place of the next node to insert is found(the Node with larger level)
                        if (sortedCopiedNode.Level > pubNode.Level)
                        {
                            // Inserted ahead of the first deeper node, which keeps shallower
                            // levels first.
                            sortedCopiedNodes.Insert(index, pubNode);
                            break;
                        }
                        else if (sortedCopiedNode.Level == pubNode.Level)
                        {
                            // Within one level nodes are ordered by ascending SortOrder; ties go
                            // after the existing node.
                            if (sortedCopiedNode.SortOrder > pubNode.SortOrder)
                            {
                                sortedCopiedNodes.Insert(index, pubNode);
                                break;
                            }
                            else
                            {
                                // When the last node has the same level and no larger SortOrder,
                                // the node is appended at the end.
                                if (sortedCopiedNodes.Count == index + 1)
                                {
                                    sortedCopiedNodes.Add(pubNode);
                                    break;
                                }
                            }
                        }
                        index++;
                    }
                }
            }

            return sortedCopiedNodes;
        }
    }
}
