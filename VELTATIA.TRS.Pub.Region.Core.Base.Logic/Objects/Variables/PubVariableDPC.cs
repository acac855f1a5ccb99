/*
 * Yields the page count of the document a publication node stands for, formatted by the variable's
 * number-format definition. Before counting, Eval redirects the page counter by node ID in the
 * PageCounterMap: merged sub-documents use their merge parent's counter, and valueless outline
 * nodes use the next node's counter when SectionNodesAdoptNextDocPagination is set. Node cover
 * pages use the counter of the node they cover. HasNoValue decides which nodes have no count, and
 * those yield NoValueStamp. Outline nodes with attachments and all other nodes report at least 1,
 * plain outline nodes report 0, and any exception is logged as a warning and yields the stamp.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableDPC : PubVariable
    {
        public PubVariableDPC() { }
        public override System.Collections.CollectionBase Definitions
        {
            get
            {
                if (_definitions == null)
                {
                    // Built once with only a number-format definition; Eval indexes the first
                    // entry of that type, so without it Eval throws and falls into the catch.
                    VariableDefinitionCollection mydef = new VariableDefinitionCollection(this);
                    mydef.Add(new NumberFormatVariableDefinition());
                    _definitions = mydef;
                }
                return _definitions;
            }
        }
        public override string Identifier
        {
            get { return "DPC"; }
        }
        public override string LongTitle
        {
            get { return "Document Page Count"; }
        }

        public override bool IsPageVariable
        {
            get { return true; }
        }
        public override bool IsDmsVariable
        {
            get { return false; }
        }

        // private methods
        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, ILogWriter logger)
        {
            try
            {
                // Null when PageCounterMap is not a PageCounterMap instance, in which case every
                // redirect below is skipped.
                var map = counter.PageCounterMap as PageCounterMap;
                // A merged sub-document takes its merge parent's counter, so the count covers the
                // whole merged document.
                if (counter.PubNode.IsMergedSubDocument())
                {
                    if (map != null)
                    {
                        var docNode = counter.PubNode as DocumentNode;
                        if (docNode != null)
                            counter = map[docNode.GetMergeParent().ID];
                    }
                }
                if (HasNoValue(counter))
                {
                    // When the map is null in this branch, the original counter is kept and
                    // evaluation continues past the no-value check instead of returning the stamp.
                    if (counter.PubNode is OutlineNode && pub.PubOptions.SectionNodesAdoptNextDocPagination && ((counter.PubNode as OutlineNode).NextNodeForNodeCover != null))
                    {
                        if (map != null)
                        {
                            var nextCounter = map[(counter.PubNode as OutlineNode).NextNodeForNodeCover.ID];
                            if (nextCounter != null)
                                counter = nextCounter;
                            else
                                return pub.PubOptions.NoValueStamp;
                        }

                    }
                    else
                    {
                        return pub.PubOptions.NoValueStamp;
                    }

                }
                // A cover page whose covered node is not Blank takes that node's counter; if the
                // lookup gives null, the cover page keeps its own counter.
                if (counter.PubNode is NodeCoverPageNode && (counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover.NodeType != NodeType.Blank)
                {
                    if (map != null)
                    {
                        var nextCounter = map[(counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover.ID];
                        if (nextCounter != null)
                            counter = nextCounter;
                    }
                }
                string result = string.Empty;
                // A document node with DocPageCount 0 yields "1"; a plain outline node always
                // yields "0", whatever its count.
                if (counter.PubNode.IsOutlineWithAttachment())
                    result = Convert.ToString(Math.Max(counter.DocPageCount, 1));
                else if (counter.PubNode is OutlineNode)
                    result = Convert.ToString(0);
                else
                    result = Convert.ToString(Math.Max(counter.DocPageCount, 1));
                var def = _definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
                result = def.FormatNumber(matchValues, result, counter.PubNode, logger);
                return result;
            }
            catch (Exception e)
            {
                // The node name logged is that of the counter after any redirect, so it may be the
                // merge parent or the next node rather than the original node.
                string msg = "There was an error retrieving Publisher variable document page ";
                msg += "count for node {0}";
                msg = string.Format(msg, counter.PubNode.Name);
                logger.Write(msg, e, MessageSeverity.Warning, string.Empty);
                return pub.PubOptions.NoValueStamp;

            }

        }
        /// <summary>
        /// True for center nodes and for document nodes without a document. A Blank node is cast to
        /// NodeCoverPageNode and judged by its next node: no next node, or a next cover page that
        /// does not count as a page, gives true; otherwise false, whatever the page count. Any
        /// other node has no value only when DocPageCount is zero or less.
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
                    if (nextNode is NodeCoverPageNode)
                    {
                        if (!(nextNode as NodeCoverPageNode).CountAsPage)
                            return true;
                    }

                    return false;
                }
            }
            else if (counter.DocPageCount <= 0)
                return true;
            return false;
        }

        /// <summary>
        /// Applies the same node-type checks as the counter overload but has no page-count test, so
        /// a node with a zero count still counts as having a value.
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


            return false;
        }
    }
}
