/*
 * Reports the section page count for the node being stamped by looking it up in the page counter
 * singleton's SectionPageNumbers, keyed by node ID. Before the lookup, node-cover pages are
 * swapped to the counter of the node they cover, found through the PageCounterMap. Outline nodes
 * are swapped the same way when the publication lets sections adopt the next document's
 * pagination. The key is then the parent's ID, or the outline node's own ID when it keeps its own
 * count. The count passes through the NumberFormatVariableDefinition built by Definitions. A
 * missing entry or any exception yields the no-value stamp.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableSPC : PubVariable
    {
        #region Constructor

        public PubVariableSPC()
        { 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Lazily builds a collection with one NumberFormatVariableDefinition, which Eval retrieves
        /// by type.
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
            get { return "SPC"; }
        }

        public override string LongTitle
        {
            get { return "Section Page Count"; }
        }

        public override bool IsPageVariable
        {
            get { return true; }
        }

        /// <summary>
        /// SPC is never a DMS variable because
        /// why would you want it to be? This is a 
        /// page variable, through and through.
        /// </summary>
        public override bool IsDmsVariable
        {
            get { return false; }
        }

        #endregion

        #region Eval

        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues,
            IPageCounter counter, IPublication pub, ILogWriter logger)
        {
            try
            {
                // The as-cast leaves null when the map is another implementation; each lookup
                // below then finds no next counter and the current counter is kept.
                var pageCounterMap = counter.PageCounterMap as PageCounterMap;

                // A node-cover page with a following node takes that node's counter when the map
                // has one, so the count reflects the covered node's section.
                if (counter.PubNode is NodeCoverPageNode &&
                    (counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover != null)
                {
                    IPageCounter nextCounter = null;
                    if (pageCounterMap != null) nextCounter = pageCounterMap[(counter.PubNode as NodeCoverPageNode).NextNodeForNodeCover.ID];
                    if (nextCounter != null)
                        counter = nextCounter;
                }

                long nodeId;

                // An outline node uses its own ID as the key. The exception is when it adopts the
                // next node's pagination and that node's counter is found; then the key becomes
                // that node's parent ID, or -1 without a parent. Every other node uses its
                // parent's ID, or -1 when it has no parent.
                if (counter.PubNode is OutlineNode)
                {
                    if (pub.PubOptions.SectionNodesAdoptNextDocPagination)
                    {
                        IPageCounter nextCounter = null;
                        // With no next node, the section keeps its own count.
                        if (pageCounterMap != null && (counter.PubNode as OutlineNode).NextNodeForNodeCover != null) nextCounter = pageCounterMap[(counter.PubNode as OutlineNode).NextNodeForNodeCover.ID];
                        if (nextCounter != null)
                        {
                            counter = nextCounter;
                            nodeId = (counter.PubNode.ParentNode != null) ? counter.PubNode.ParentNode.ID : -1;
                        }
                        else
                        {
                            nodeId = counter.PubNode.ID;
                        }
                    }
                    else
                    {
                        nodeId = counter.PubNode.ID;
                    }
                    
                }
                else
                    nodeId = (counter.PubNode.ParentNode != null) ?
                        counter.PubNode.ParentNode.ID : -1;

                // If SectionPageNumbers has no entry for the key, for example the -1 of a
                // parentless node, the stamp is returned instead of a number.
                IPageCounterSingleton singleton =
                    GetPageCounterSingleton();

                if (singleton.SectionPageNumbers.ContainsKey(nodeId))
                {
                    string returnValue = Convert.ToString(
                        singleton.SectionPageNumbers[nodeId]);

                    // Reads the field directly, so Definitions must have been read before
                    // evaluation; a null field throws here and the catch returns the stamp.
                    VariableDefinitionCollection defs = this._definitions;
                    NumberFormatVariableDefinition numberFormatter =
                        defs.GetWithType(
                            typeof(NumberFormatVariableDefinition))[0]
                            as NumberFormatVariableDefinition;

                    // Without a formatter the plain decimal count is returned, e.g. "12".
                    if (numberFormatter != null)
                        returnValue =
                            numberFormatter.FormatNumber(matchValues,
                                returnValue, counter.PubNode, logger);

                    return returnValue;
                }
                else
                    return pub.PubOptions.NoValueStamp;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable section page count";
                logMessage += "for the node {0}";
                logMessage = string.Format(logMessage, counter.PubNode.Name);

                logger.Write(logMessage, ex, MessageSeverity.Error,
                    string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
    }
}
