/*
 * Computes the publication page number shown on a page and returns it as formatted text.
 * Definitions builds a collection holding one NumberFormatVariableDefinition on first read and
 * caches it, and Eval later fetches that definition. Eval first asks HasNoValue(IPageCounter)
 * whether the counter's node has a number at all. A section (outline) node without one can borrow
 * the counter of the node that follows it when the publication lets sections adopt the next
 * document's pagination. Failures and numberless nodes yield the publication's no-value stamp.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariablePPN : PubVariable
    {
        #region Constructor

        public PubVariablePPN()
        { 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds a single NumberFormatVariableDefinition, which Eval later retrieves by type as
        /// element 0.
        /// </summary>
        public override CollectionBase Definitions
        {
            get
            {
                if (_definitions == null)
                {
                    VariableDefinitionCollection defs =
                        new VariableDefinitionCollection(this);
                    defs.Add(new NumberFormatVariableDefinition());

                    _definitions = defs;
                }

                return _definitions;
            }
        }

        public override string Identifier
        {
            get { return "PPN"; }
        }

        public override string LongTitle
        {
            get { return "Publication Page Number"; }
        }

        public override bool IsPageVariable
        {
            get { return true; }
        }

        /// <summary>
        /// PPN is never a DMS variable because
        /// why would you want it to be? This is a 
        /// page variable, through and through.
        /// </summary>
        public override bool IsDmsVariable
        {
            get { return false; }
        }

        #endregion

        #region Eval

        /// <summary>
        /// Receives the counter for the node being stamped and the page number within it; both may
        /// be replaced below before the number is computed. Any exception, including a missing
        /// formatter, is logged at error severity and becomes the no-value stamp.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues,
            IPageCounter counter,
            IPublication pub,
            int pageNumber,
            ILogWriter logger)
        {
            try
            {
                if (HasNoValue(counter))
                {
                    // An outline node can borrow a number only when three things hold: the
                    // publication lets sections adopt the next document's pagination, the node has
                    // a following node, and that node's counter is found by ID in the page counter
                    // map.
                    if (counter.PubNode is OutlineNode && pub.PubOptions.SectionNodesAdoptNextDocPagination && ((counter.PubNode as OutlineNode).NextNodeForNodeCover != null))
                    {
                        // The as-cast leaves null when the map is another implementation, so no
                        // next counter is found and the stamp is returned.
                        var map = counter.PageCounterMap as PageCounterMap;
                        IPageCounter nextCounter = null;
                        if (map != null)
                            nextCounter = map[(counter.PubNode as OutlineNode).NextNodeForNodeCover.ID];
                        if (nextCounter != null)
                        {
                            counter = nextCounter;
                            if (counter.PubNode is DocumentNode && pub.PubOptions.SectionNodesAdoptNextDocPagination)
                            {
                                // Borrowing from a document restarts at its start page, clamped to
                                // at least 1, so a StartPage of 0 or less becomes 1.
                                pageNumber = Math.Max(counter.PubNode.Document.StartPage, 1);
                            }
                        }
                        else
                            return pub.PubOptions.NoValueStamp;
                    }
                    else
                    {
                        return pub.PubOptions.NoValueStamp;
                    }
                }

                // Raw number before formatting: PubPageNum + pageNumber - DocPageOffset, e.g. 10 +
                // 3 - 1 gives "12".
                string returnValue =
                    Convert.ToString(counter.PubPageNum +
                        pageNumber - counter.DocPageOffset);

                // Reads the field rather than the Definitions property, so Definitions must have
                // been read before evaluation; otherwise the null field throws here and the catch
                // returns the stamp.
                VariableDefinitionCollection defs = this._definitions;
                NumberFormatVariableDefinition numberFormatter =
                    defs.GetWithType(
                        typeof(NumberFormatVariableDefinition))[0]
                        as NumberFormatVariableDefinition;

                // The formatter gets the match values and the node, so the final text can differ
                // from the plain decimal string.
                returnValue =
                    numberFormatter.FormatNumber(matchValues,
                        returnValue, counter.PubNode, logger);

                return returnValue;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable publication ";
                logMessage += "page number for node {0}";
                logMessage = string.Format(logMessage, counter.PubNode.Name);

                logger.Write(logMessage, ex, MessageSeverity.Error,
                    string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// Checks run in order and the first match returns true. The node has no number in each of
        /// these cases: it is a crosshatch node; it is a workflow node while the publication cover
        /// page does not count as a page; it is an inserted node-cover page set not to count; it is
        /// an outline node while table pages are not counted; it is a document node with no
        /// document. A counter with a DocPageCount of zero or less also has no number.
        /// </summary>
        private bool HasNoValue(IPageCounter counter)
        {
            IPubNode node = counter.PubNode;

            if (node.NodeType == NodeType.CrosshatchNode)
                return true;

            if (node.NodeType == NodeType.WorkflowNode &&
                !node.Publication.CoverPage.CountAsPage)
                return true;

            if (node is NodeCoverPageNode &&
                node.NodeType == NodeType.InsertedNode &&
                !(node as NodeCoverPageNode).CountAsPage)
                return true;

            if (node.NodeType == NodeType.OutlineNode &&
                !node.Publication.PubOptions.CountTablePage)
                return true;

            if (node.NodeType == NodeType.DocumentNode && node.GetDocument() == null)
                return true;

            // A merged sub-document keeps its value even when its counter reports no pages of its
            // own.
            if (counter.DocPageCount <= 0 &&
                !counter.PubNode.IsMergedSubDocument())
                return true;

            return false;
        }

        /// For ShowHide Variable.
        private bool HasNoValue(IPubNode node)
        {
            if (node.NodeType == NodeType.CrosshatchNode)
                return true;

            if (node.NodeType == NodeType.WorkflowNode &&
                !node.Publication.CoverPage.CountAsPage)
                return true;

            if (node is NodeCoverPageNode &&
                node.NodeType == NodeType.InsertedNode &&
                !(node as NodeCoverPageNode).CountAsPage)
                return true;

            if (node.NodeType == NodeType.OutlineNode &&
                !node.Publication.PubOptions.CountTablePage)
                return true;

            if (node.NodeType == NodeType.DocumentNode && node.GetDocument() == null)
                return true;

            return false;
        }

        #endregion
    }
}
