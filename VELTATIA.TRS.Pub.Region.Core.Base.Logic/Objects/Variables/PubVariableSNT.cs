/*
 * Supplies the node's short title as a variable value and is flagged for tabs and auto numbering.
 * One Eval takes the node from the page counter being stamped and logs failures through ILogWriter
 * at error severity. The other takes the node directly and logs through log4net as a warning. Both
 * return the publication's no-value stamp when StringHelper.IsNullOrEmpty reports the title empty.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableSNT : PubVariable
    {
        #region Constructor

        public PubVariableSNT()
        { 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first read and cached; it stays empty because the title takes no formatting
        /// options.
        /// </summary>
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

        public override bool IsTabVariable
        {
            get { return true; }
        }

        public override string Identifier
        {
            get { return "SNT"; }
        }

        public override string LongTitle
        {
            get { return "Short Node Title"; }
        }

        public override bool IsAutoNumberingVariable
        {
            get { return true; }
        }

        #endregion

        #region Eval

        /// <summary>
        /// Page-stamping overload: the node is read from counter.PubNode, with no separate null
        /// check on the counter or the node.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPageCounter counter,
            IPublication pub, ILogWriter logger)
        {
            try
            {
                if (StringHelper.IsNullOrEmpty(
                    counter.PubNode.ShortTitle, true))
                    return pub.PubOptions.NoValueStamp;

                return counter.PubNode.ShortTitle;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable short node title";
                logMessage += "for the node {0}";
                logMessage = string.Format(logMessage, counter.PubNode.Name);

                logger.Write(logMessage, ex, MessageSeverity.Error,
                    string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// For ShowHide Variable.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPubNode node,
            IPublication pub, ILog logger)
        {
            // This overload receives the node itself. It treats a null node like an empty title
            // and returns the stamp without throwing.
            try
            {
                if (node == null || StringHelper.IsNullOrEmpty(
                    node.ShortTitle, true))
                    return pub.PubOptions.NoValueStamp;

                return node.ShortTitle;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable short node title";
                logMessage += "for the node {0}";
                logMessage = string.Format(logMessage, node.Name);

                // Failures here are logged as warnings through log4net, not as errors.
                logger.Warn(logMessage, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
    }
}
