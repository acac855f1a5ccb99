/*
 * Turns a node's module number into stamped text. The three Eval overloads take a page counter, a
 * single node or a volume; each reads ModuleNum from the relevant node, converts it to a string
 * and passes it through the number format definition. The counter overload reports errors through
 * ILogWriter, the node and volume overloads through a log4net ILog, and every overload returns the
 * no-value stamp after logging a warning.
 */
using System;
using System.Collections;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Evaluates "MN", the module number, for page stamping, single nodes and volumes; each
    /// overload formats it with the number format definition.
    /// </summary>
    public class PubVariableMN : PubVariable
    {
        public PubVariableMN() { }
        /// <summary>
        /// Created once and cached; each Eval takes the first NumberFormatVariableDefinition found
        /// by type, so the collection must keep one.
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
            get { return "MN"; }
        }

        public override string LongTitle
        {
            get { return "Module Number"; }
        }

        /// <summary>
        /// These four flags are overridden to true here, whereas DPN and DPC override
        /// IsPageVariable instead.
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
                // ModuleNum is read from the counter's own node; unlike DPN there is no
                // redirection to cover-page or merge targets.
                string result = Convert.ToString(counter.PubNode.ModuleNum);
                var def = _definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
                result = def.FormatNumber(matchValues, result, counter.PubNode, logger);
                return result;
            }
            catch (Exception e)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "number for node {0}";
                msg = string.Format(msg, counter.PubNode.Name);
                logger.Write(msg, e, MessageSeverity.Warning, string.Empty);
                return pub.PubOptions.NoValueStamp;

            }
        }

        /// <summary>
        /// Logs through log4net's ILog rather than the ILogWriter used by the counter overload.
        /// </summary>
        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IPubNode node, IPublication pub, ILog logger)
        {
            IPubOptions options = pub.PubOptions;
            try
            {
                // A missing node is numbered as module 1 rather than given the no-value stamp.
                string result = node == null ? "1" : node.ModuleNum.ToString();
                var def = _definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
                // FormatNumber is handed the node itself, which is null when the fallback "1" was
                // used.
                result = def.FormatNumber(matchValues, result, node, logger);
                return result;
            }
            catch (Exception e)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "number for node {0}";
                msg = string.Format(msg, node.Name);
                logger.Warn(msg, e);
                return pub.PubOptions.NoValueStamp;

            }
        }

        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IVolume vol, IPublication pub, ILog logger)
        {
            // StartNode is read before the try block, so an exception raised by that read reaches
            // the caller instead of being logged here.
            IPubNode volumeNode = vol.StartNode;
            IPubOptions options = pub.PubOptions;
            try
            {
                // A volume with no start node is numbered as module 1.
                string result = volumeNode == null ? "1" : volumeNode.ModuleNum.ToString();
                var def = _definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
                // The volume's start node, not the volume itself, is what FormatNumber receives.
                result = def.FormatNumber(matchValues, result, volumeNode, logger);
                return result;
            }
            catch (Exception e)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "number for node {0}";
                msg = string.Format(msg, volumeNode.Name);
                logger.Warn(msg, e);
                return pub.PubOptions.NoValueStamp;

            }
        }
    }
}
