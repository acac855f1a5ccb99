/*
 * Produces the relative output location for the node being stamped, as a path beginning with .\
 * and followed by a location name. For Word output the name comes from the page counter's Tag; for
 * other output types it comes from the node's volume name. Nodes without a location, and any
 * exception, yield the publication's no-value stamp, and exceptions are logged at error severity.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableROL : PubVariable
    {
        #region Constructor

        public PubVariableROL()
        { 
        }

        #endregion

        #region Properties

        public override CollectionBase Definitions
        {
            get
            {
                if (_definitions == null)
                {
                    _definitions =
                        new VariableDefinitionCollection(this);
                }

                return _definitions;
            }
        }

        public override string Identifier
        {
            get { return "ROL"; }
        }

        public override string LongTitle
        {
            get { return "Relative Output Location"; }
        }

        #endregion

        #region Eval

        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, ILogWriter logger)
        {
            try
            {
                IPubNode node = counter.PubNode;

                // Three cases have no location: a document node whose document is missing, Word
                // output whose counter carries no Tag, and crosshatch nodes. Testing Tag here
                // guarantees that it is non-null in the Word branch below.
                if (((node.NodeType == NodeType.DocumentNode && node.GetDocument() == null) ||
                    (pub.PubOptions.OutputType == OutputType.Word && counter.Tag == null)) ||
                    node.NodeType == NodeType.CrosshatchNode)
                {
                    return pub.PubOptions.NoValueStamp;
                }
                else if (pub.PubOptions.OutputType == OutputType.Word)
                {
                    // Line breaks in the tag become backslashes, so a tag of A, newline, B yields
                    // .\A\B.
                    return @".\" + counter.Tag.ToString().Replace("\n", "\\");
                }
                else
                {
                    // A node with no volume throws here, and the catch below turns that into the
                    // stamp.
                    return @".\" + node.Volume.Name;
                }
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable relative";
                logMessage += "output location for the node {0}";
                logMessage = string.Format(logMessage, counter.PubNode.Name);

                logger.Write(logMessage, ex, MessageSeverity.Error,
                    string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
    }
}
