/*
 * Works out the page number a node shows within its own document. Eval starts from the page number
 * it is given and first asks the counter-based HasNoValue whether the node can carry a number at
 * all. An outline section may borrow the next node's counter when
 * SectionNodesAdoptNextDocPagination is set. Cover pages then switch to the counter of the node
 * they cover, and merged sub-documents are shifted by their start inside the merge parent. The
 * counter's offset is subtracted before number formatting, and any exception is logged as a
 * warning and gives the no-value stamp.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;


namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Evaluates "DPN", the page number within the current document, after subtracting the
    /// counter's document page offset.
    /// </summary>
    public class PubVariableDPN : PubVariable
    {
        public PubVariableDPN() { }
        /// <summary>
        /// Built on first read and cached in _definitions; Eval fetches the number format
        /// definition by type and takes the first entry, so it has to stay in this collection.
        /// </summary>
        public override System.Collections.CollectionBase Definitions
        {
            get
            {
                if (_definitions == null)
                {
                    VariableDefinitionCollection mydef = new VariableDefinitionCollection(this);
                    mydef.Add(new NumberFormatVariableDefinition());
                    _definitions = mydef;
                }
                return _definitions;
            }
        }
        public override string Identifier
        {
            get { return "DPN"; }
        }
        public override string LongTitle
        {
            get { return "Document Page Number"; }
        }
        public override bool IsPageVariable
        {
            get { return true; }
        }
        public override bool IsDmsVariable
        {
            get { return false; }
        }

        /// <summary>
        /// pageNumber is the absolute page being stamped; the section and cover-page branches
        /// overwrite it with a document start page before the offset is subtracted.
        /// </summary>
        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, int pageNumber, ILogWriter logger)
        {
            try
            {
                // The map is only used when PageCounterMap really is a PageCounterMap; with no map
                // every redirect below is skipped and the node's own counter is kept.
                var map = counter.PageCounterMap as PageCounterMap;
                if (HasNoValue(counter))
                {
                    // Only an outline section with adoption switched on and a next node escapes
                    // the no-value stamp here; if the map is missing it falls through with its own
                    // counter.
                    if (counter.PubNode is OutlineNode && pub.PubOptions.SectionNodesAdoptNextDocPagination && ((counter.PubNode as OutlineNode).NextNodeForNodeCover != null))
                    {
                        if (map != null)
                        {
                            var nextCounter = map[(counter.PubNode as OutlineNode).NextNodeForNodeCover.ID];
                            // A next node with no counter in the map gives the no-value stamp.
                            if (nextCounter != null)
                            {
                                counter = nextCounter;
                                // A section that adopts the next document's pagination shows that
                                // document's start page, with a floor of 1.
                                if (counter.PubNode is DocumentNode && pub.PubOptions.SectionNodesAdoptNextDocPagination)
                                {
                                    pageNumber = Math.Max(counter.PubNode.Document.StartPage, 1);
                                }
                            }
                            else
                                return pub.PubOptions.NoValueStamp;
                        }

                    }
                    else
                    {
                        return pub.PubOptions.NoValueStamp;
                    }

                }
                // A cover page whose covered node is a blank keeps its own counter and the
                // incoming page number.
                if (counter.PubNode is NodeCoverPageNode && (counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover.NodeType != NodeType.Blank)
                {
                    if (map != null)
                    {
                        var nextCounter = map[(counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover.ID];
                        // If the covered node has no counter, the cover page's own counter stays
                        // in use for the start page check below.
                        if (nextCounter != null)
                            counter = nextCounter;
                    }
                    // Cover pages take the start page of the covered document, floor 1, while an
                    // outline target shows 0.
                    if (counter.PubNode.Document != null)
                    {
                        pageNumber = Math.Max(counter.PubNode.Document.StartPage, 1);
                    }
                    else if (counter.PubNode is OutlineNode)
                        pageNumber = 0;
                }
                // A merged sub-document adds its start position within the merge parent, so
                // numbering continues across the merged parts.
                if (counter.PubNode.IsMergedSubDocument())
                {
                    if (map != null)
                    {
                        var docNode = counter.PubNode as DocumentNode;
                        if (docNode != null)
                        {
                            var counterParent = map[docNode.GetMergeParent().ID];
                            // The merge parent's counter reports where this part begins, and that
                            // is added to the page number before the offset is removed.
                            pageNumber += counterParent.GetDocumentStartPageNumber(counter);
                        }
                    }
                }
                // For example pageNumber 12 with DocPageOffset 9 stamps "3".
                string result = Convert.ToString(pageNumber - counter.DocPageOffset);
                var def = _definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
                result = def.FormatNumber(matchValues, result, counter.PubNode, logger);
                return result;
            }
            catch (Exception e)
            {
                // Errors are logged against the node of whichever counter is in use at that moment
                // and are never rethrown.
                string msg = "There was an error retrieving Publisher variable document page ";
                msg += "number for node {0}";
                msg = string.Format(msg, counter.PubNode.Name);
                logger.Write(msg, e, MessageSeverity.Warning, string.Empty);
                return pub.PubOptions.NoValueStamp;

            }
        }

        /// <summary>
        /// Checks run in order: center node, document node without a document, blank node judged by
        /// its covered node, then an empty page count; unlike the page count variable, a merged
        /// sub-document with no pages of its own still has a value, since its number comes from the
        /// merge parent.
        /// </summary>
        private bool HasNoValue(IPageCounter counter)
        {
            IPubNode counterNode = counter.PubNode;
            if (counterNode.NodeType == NodeType.CenterNode)
                return true;
            else if (counterNode.NodeType == NodeType.Document && counterNode.GetDocument() == null)
                return true;
            else if (counterNode.NodeType == NodeType.Blank)
            {
                IPubNode nextNode = (counterNode as NodeCoverPageNode).NextNodeForNodeCover;
                if (nextNode == null)
                    return true;
                else
                {
                    // Only a covered cover page that does not count as a page makes the blank
                    // valueless; any other covered node gives it a value.
                    if (nextNode is NodeCoverPageNode)
                    {
                        if (!(nextNode as NodeCoverPageNode).CountAsPage)
                            return true;
                    }

                    return false;
                }
            }
            else if (counter.DocPageCount <= 0 && !counter.PubNode.IsMergedSubDocument())
                return true;

            return false;
        }
        /// <summary>
        /// Same node-type checks as the counter overload, without the page count test.
        /// </summary>
        private bool HasNoValue(IPubNode node)
        {
            if (node.NodeType == NodeType.CenterNode)
                return true;
            else if (node.NodeType == NodeType.Document && node.GetDocument() == null)
                return true;
            else if (node.NodeType == NodeType.Blank)
            {
                IPubNode nextNode = (node as NodeCoverPageNode).NextNodeForNodeCover;
                if (nextNode == null)
                    return true;
                else
                {
                    if (nextNode is NodeCoverPageNode)
                    {
                        if (!(nextNode as NodeCoverPageNode).CountAsPage)
                            return true;
                    }

                    return false;
                }
            }
            else return false;
        }
    }
}
