/*
 * Computes the section page number for the page being stamped from the counter's SectionPageNum,
 * the page number within the node and the counter's DocPageOffset. HasNoValue(IPageCounter) first
 * screens out nodes without a number. Outline nodes may still borrow the following node's counter
 * when sections adopt the next document's pagination. Node-cover pages are then redirected to the
 * node they cover and restart at that node's document start page. The raw number goes through the
 * NumberFormatVariableDefinition created lazily by Definitions. Any exception is logged and
 * replaced by the no-value stamp.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableSPN : PubVariable
    {
        #region Constructor

        public PubVariableSPN()
        { 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds one NumberFormatVariableDefinition, fetched by type in Eval.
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
            get { return "SPN"; }
        }

        public override string LongTitle
        {
            get { return "Section Page Number"; }
        }

        public override bool IsPageVariable
        {
            get { return true; }
        }

        /// <summary>
        /// SPN is never a DMS variable because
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
        /// be replaced below before the number is computed.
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
                // Null when the map is another implementation; the lookups below then find no next
                // counter.
                var pageCounterMap = counter.PageCounterMap as PageCounterMap;

                if (HasNoValue(counter))
                {
                    // Outline borrowing needs the adopt-pagination option, a following node and a
                    // counter for it in the map; without that counter the stamp is returned.
                    if (counter.PubNode is OutlineNode && pub.PubOptions.SectionNodesAdoptNextDocPagination && ((counter.PubNode as OutlineNode).NextNodeForNodeCover != null))
                    {
                        IPageCounter nextCounter = null;
                        if (pageCounterMap != null)
                            nextCounter = pageCounterMap[(counter.PubNode as OutlineNode).NextNodeForNodeCover.ID];
                        if (nextCounter != null)
                        {
                            counter = nextCounter;
                            if (counter.PubNode is DocumentNode && pub.PubOptions.SectionNodesAdoptNextDocPagination)
                            {
                                // Restarts at the borrowed document's start page, clamped to at
                                // least 1.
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

                // A node-cover page whose covered node is not an inserted node takes its number
                // from the covered node. The counter is swapped when the map has one, and the page
                // number becomes the document's start page, at least 1, or 0 for an outline node
                // with no document.
                if (counter.PubNode is NodeCoverPageNode && (counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover.NodeType != NodeType.InsertedNode)
                {
                    IPageCounter nextCounter = null;
                    if (pageCounterMap != null) nextCounter = pageCounterMap[(counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover.ID];
                    if (nextCounter != null)
                        counter = nextCounter;
                    if (counter.PubNode.Document != null)
                    {
                        pageNumber = Math.Max(counter.PubNode.Document.StartPage, 1);
                    }
                    else if (counter.PubNode is OutlineNode)
                        pageNumber = 0;
                }

                string returnValue = string.Empty;
                // An outline node without an attachment gets a raw value of 0. Every other node
                // computes SectionPageNum + pageNumber - DocPageOffset, e.g. 4 + 2 - 1 gives "5".
                if (counter.PubNode is OutlineNode && !(counter.PubNode.IsOutlineWithAttachment()))
                    returnValue = Convert.ToString(0);
                else
                    returnValue = Convert.ToString(counter.SectionPageNum +
                        pageNumber - counter.DocPageOffset);

                // Reads the field directly, so Definitions must have been read first; a null field
                // throws and the catch returns the stamp.
                VariableDefinitionCollection defs = this._definitions;
                NumberFormatVariableDefinition numberFormatter =
                    defs.GetWithType(
                        typeof(NumberFormatVariableDefinition))[0]
                        as NumberFormatVariableDefinition;

                // Without a formatter the plain decimal string is returned.
                if (numberFormatter != null)
                    returnValue =
                        numberFormatter.FormatNumber(matchValues,
                            returnValue, counter.PubNode, logger);

                return returnValue;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable section page number";
                logMessage += "for the node {0}";
                logMessage = string.Format(logMessage, counter.PubNode.Name);

                logger.Write(logMessage, ex, MessageSeverity.Error,
                    string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// Screens out nodes without a section page number. The node has none in these cases: it is
        /// a crosshatch node; it is a workflow node while the cover page does not count; it is an
        /// outline node while table pages are not counted; it is a document node with no document.
        /// Unlike a publication page check, no DocPageCount test is made.
        /// </summary>
        private bool HasNoValue(IPageCounter counter)
        {
            IPubNode node = counter.PubNode;

            if (node.NodeType == NodeType.CrosshatchNode)
                return true;

            if (node.NodeType == NodeType.WorkflowNode &&
                !node.Publication.CoverPage.CountAsPage)
                return true;

            // An inserted node has a value only if it is a node-cover page with a following node.
            if (node.NodeType == NodeType.InsertedNode)
            {
                IPubNode nextNode = null;
                if (node is NodeCoverPageNode)
                    nextNode = ((NodeCoverPageNode)node).NextNodeForNodeCover;

                if (nextNode == null)
                    return true;

                // Only the following node's CountAsPage is consulted, not the cover page's own; a
                // following node of another type always passes.
                if (nextNode is NodeCoverPageNode)
                {
                    if (!((NodeCoverPageNode)nextNode).CountAsPage)
                        return true;
                }
            }
            else if (node.NodeType == NodeType.OutlineNode &&
                !node.Publication.PubOptions.CountTablePage)
                return true;

            if (node.NodeType == NodeType.DocumentNode &&
                node.GetDocument() == null)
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

            if (node.NodeType == NodeType.InsertedNode)
            {
                IPubNode nextNode = null;
                if (node is NodeCoverPageNode)
                    nextNode = ((NodeCoverPageNode)node).NextNodeForNodeCover;

                if (nextNode == null)
                    return true;

                if (nextNode is NodeCoverPageNode)
                {
                    if (!((NodeCoverPageNode)nextNode).CountAsPage)
                        return true;
                }
            }
            else if (node.NodeType == NodeType.OutlineNode &&
                !node.Publication.PubOptions.CountTablePage)
                return true;

            if (node.NodeType == NodeType.DocumentNode &&
                node.GetDocument() == null)
                return true;

            return false;
        }

        #endregion
    }
}
