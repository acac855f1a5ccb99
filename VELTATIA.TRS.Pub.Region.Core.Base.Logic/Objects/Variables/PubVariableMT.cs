/*
 * Gives the name of the module node above a node, for page counters, single nodes and volumes.
 * Every Eval overload looks up ModuleNode on the node in question and returns its Name unchanged,
 * falling back to the no-value stamp when the input node or its module node is missing. Exceptions
 * are logged as warnings, through ILogWriter for the counter overload and log4net's ILog for the
 * others, and also yield the stamp.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Evaluates "MT", the name of the node's module node, with the no-value stamp when the node
    /// has no module.
    /// </summary>
    public class PubVariableMT : PubVariable
    {
        public PubVariableMT() { }
        public override System.Collections.CollectionBase Definitions
        {
            get
            {
                // Has no definitions, so the title is never number formatted.
                return _definitions ?? (_definitions = new VariableDefinitionCollection(this));
            }
        }
        public override string Identifier
        {
            get { return "MT"; }
        }
        public override string LongTitle
        {
            get { return "Module Title"; }
        }

        /// <summary>
        /// Set for the same four uses as MN.
        /// </summary>
        public override bool IsVolumeNamingVariable
        {
            get { return true; }
        }
        public override bool IsTabVariable
        {
            get { return true; }
        }
        public override bool IsOutputPathVariable
        {
            get { return true; }
        }
        public override bool IsAutoNumberingVariable
        {
            get { return true; }
        }
        // private methods
        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, ILogWriter logger)
        {
            IPubOptions options = pub.PubOptions;
            try
            {
                // The module title is taken from the counter's own node; no cover-page or merge
                // redirection applies.
                IPubNode moduleNode = counter.PubNode.ModuleNode;
                if (moduleNode != null)
                    return moduleNode.Name;
                else
                    return pub.PubOptions.NoValueStamp;
            }
            catch (Exception e)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "title for node {0}";
                msg = string.Format(msg, counter.PubNode.Name);
                logger.Write(msg, e, MessageSeverity.Warning, string.Empty);
                return pub.PubOptions.NoValueStamp;

            }
        }

        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IPubNode node, IPublication pub, ILog logger)
        {
            IPubOptions options = pub.PubOptions;
            try
            {
                // Unlike MN, which treats a missing node as module 1, a missing node has no title
                // and gets the stamp.
                if (node == null)
                    return pub.PubOptions.NoValueStamp;
                IPubNode moduleNode = node.ModuleNode;
                if (moduleNode != null)
                    return moduleNode.Name;
                else
                    return pub.PubOptions.NoValueStamp;
            }
            catch (Exception e)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "title for node {0}";
                msg = string.Format(msg, node.Name);
                logger.Warn(msg, e);
                return pub.PubOptions.NoValueStamp;

            }
        }

        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IVolume vol, IPublication pub, ILog logger)
        {
            IPubOptions options = pub.PubOptions;
            // StartNode is read outside the try block, so a failure in that read reaches the
            // caller unlogged.
            IPubNode volumeNode = vol.StartNode;
            // An empty volume is logged and stamped before the try block; the null check inside
            // the try can therefore never be reached.
            if (volumeNode == null)
            {
                string msg2 = "Volume contains no nodes. Cannot calculate module title.";
                // This warning carries no exception and names no node, because there is no start
                // node to name.
                logger.Warn(msg2);
                return options.NoValueStamp;
            }
            try
            {
                if (volumeNode == null)
                    return pub.PubOptions.NoValueStamp;

                // A volume is titled by the module of its start node.
                IPubNode moduleNode = volumeNode.ModuleNode;
                if (moduleNode != null)
                    return moduleNode.Name;
                else
                    return pub.PubOptions.NoValueStamp;
            }
            catch (Exception e)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "title for node {0}";
                msg = string.Format(msg, volumeNode.Name);
                logger.Warn(msg, e);
                return pub.PubOptions.NoValueStamp;

            }
        }
    }
}
