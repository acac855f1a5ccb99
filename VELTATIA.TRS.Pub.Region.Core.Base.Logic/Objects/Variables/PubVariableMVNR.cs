using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Variable to provide the module volume number range.
    /// </summary>
    public class PubVariableMVNR : PubVariable
    {
        #region Construction

        /// <summary>
        /// Constructor which sets the properties specific to a
        /// certain type of variable.
        /// <seealso cref="VELTATIA.TRS.Common.Core.Logic.PubVariable"/>
        /// </summary>
        public PubVariableMVNR()
            : base()
        {
        }

        #endregion

        #region Overridable Properties
        #region Definitions

        /// <summary>
        /// Defines the collection of methods that can be used
        /// to evaluate this variable.
        /// </summary>
        /// <seealso cref="VELTATIA.TRS.Common.Core.Logic.VariableDefinitionCollection"/>
        public override CollectionBase Definitions
        {
            // Built once and cached; Eval reads _definitions directly and relies on this getter.
            get
            {
                if (_definitions == null)
                {
                    VariableDefinitionCollection coll = new VariableDefinitionCollection(this);
                    // The join definition combines the start and end numbers; the number format
                    // definition formats each of them.
                    coll.Add(new JoinVariableDefinition());
                    coll.Add(new NumberFormatVariableDefinition());
                    _definitions = coll;
                }
                return _definitions;
            }
        }

        #endregion
        #region Identifier

        /// <summary>
        /// Provides a property which, when overridden, will
        /// return the identifier of a type of Variable, such as
        /// Variable.ID for a variable whose identifier is 'Variable',
        /// or PageNumber.ID for a page number whose identifier is
        /// 'Page'
        /// <para />
        /// This property exists because the identifier can change for
        /// different types of variables that require different 
        /// VariableTypeIDs.
        /// </summary>
        public override string Identifier
        {
            get
            {
                return "MVNR";
            }
        }

        #endregion
        #region LongTitle

        /// <summary>
        /// Returns the descriptive title of the variable.
        /// </summary>
        /// <example>
        /// 'Variable' would be the LongTitle of a variable
        /// whose Identifier is 'Variable'.
        /// </example>
        public override string LongTitle
        {
            get
            {
                return "Module Volume Number Range";
            }
        }

        #endregion
        #region IsHybridVariable
        /// <summary>
        /// Prevents the MVNR variable from being used in a hybrid publication
        /// </summary>
        public override bool IsHybridVariable
        {
            get
            {
                return false;
            }
        }
        #endregion
        #endregion
        #region PubVariableEvaluationMethods
        #region Eval Page Counter

        /// <summary>
        /// Evaluates the PageCounter object and returns the volume
        /// number range string. The Publisher engine determines
        /// what to do with this variable.
        /// </summary>
        /// <param name="matchValues">The regular expression Match
        /// arguments grouped in a hashtable. Ordinarily, if the
        /// 'argument' regular expression group is specified, this
        /// data is required in order to properly evaluate the
        /// variable.</param>
        /// <param name="counter">Represents the state of the page number
        /// as it is found in the publication document.</param>
        /// <param name="pub">Represents the current publication. This
        /// will be passed to each variable.</param>
        /// <param name="logger">Represents the logging object used to
        /// log warnings and errors.</param>
        /// <returns>The module volume number range object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(Hashtable matchValues,
            IPageCounter counter,
            IPublication pub,
            ILogWriter logger)
        {
            // Hybrid output is refused before any volume number is read.
            IPubOptions options = pub.PubOptions;
            // Hybrid publications cannot count number of volumes
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVNR for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, counter.PubNode.Name);
                logger.Write(msg, MessageSeverity.Warning, string.Empty);
                return options.NoValueStamp;
            }
            try
            {
                string startVolNum = counter.ModuleVolumeNumber.ToString();
                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                // The start number is formatted before the end number is known, so a single-number
                // result is already formatted.
                startVolNum = def.FormatNumber(matchValues, startVolNum, counter.PubNode, logger);
                string endVolNum = string.Empty;
                // Only a node with children has a range; the end is the module volume number of
                // its last child.
                if (counter.PubNode.ChildNodes != null && counter.PubNode.ChildNodes.Count > 0)
                {
                    endVolNum = counter.PubNode.LastChildNode.GetModuleVolumeNumber().ToString();
                }
                // With no children or an unknown end number, only the start number is returned,
                // for example "3" rather than "3 - -1".
                if (endVolNum == "-1" || endVolNum == string.Empty)
                {
                    return startVolNum;
                }
                endVolNum = def.FormatNumber(matchValues, endVolNum, counter.PubNode, logger);
                JoinVariableDefinition join =
                    (JoinVariableDefinition)defs.GetWithType(typeof(JoinVariableDefinition))[0];
                // Both ends are formatted with the same definition and joined with " - " unless
                // the match arguments choose otherwise, for example "2 - 5".
                return join.Join(matchValues, " - ", new string[] { startVolNum, endVolNum });
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume number range for node {0}";
                msg = String.Format(msg,
                    counter.PubNode.Name);
                logger.Write(msg, ex, MessageSeverity.Warning, String.Empty);
                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
        #region Eval PubNode

        /// <summary>
        /// Evaluates the PubNode object and returns the module
        /// volume number range string. The Publisher engine determines
        /// what to do with this variable.
        /// </summary>
        /// <param name="matchValues">The regular expression Match
        /// arguments grouped in a hashtable. Ordinarily, if the
        /// 'argument' regular expression group is specified, this
        /// data is required in order to properly evaluate the
        /// variable.</param>
        /// <param name="node">Represents a node from within the
        /// current publication. This node will be used to return its
        /// module volume number range.</param>
        /// <param name="pub">Represents the current publication. This
        /// will be passed to each variable.</param>
        /// <param name="logger">Represents the logging object used to
        /// log warnings and errors.</param>
        /// <returns>The volume number range object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(
            Hashtable matchValues,
            IPubNode node,
            IPublication pub,
            ILog logger)
        {
            // Like the counter overload, this refuses Hybrid output.
            IPubOptions options = pub.PubOptions;
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVNR for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, node.Name);
                logger.Warn(msg);
                return options.NoValueStamp;
            }
            try
            {
                if (node == null)
                    return options.NoValueStamp;
                string startVolNum = node.GetModuleVolumeNumber().ToString();
                // An unknown start number gives the no-value marker; an unknown end number only
                // drops the range.
                if (startVolNum == "-1")
                    return options.NoValueStamp;
                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                startVolNum = def.FormatNumber(matchValues, startVolNum, node, logger);
                string endVolNum = string.Empty;
                // The end of the range is the module volume number of the last child node.
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    endVolNum = node.LastChildNode.GetModuleVolumeNumber().ToString();
                }
                // No children or an end of "-1" leaves just the formatted start number.
                if (endVolNum == "-1" || endVolNum == string.Empty)
                {
                    return startVolNum;
                }
                endVolNum = def.FormatNumber(matchValues, endVolNum, node, logger);
                JoinVariableDefinition join =
                    (JoinVariableDefinition)defs.GetWithType(typeof(JoinVariableDefinition))[0];
                return join.Join(matchValues, " - ", new string[] { startVolNum, endVolNum });
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume number range for node {0}";
                msg = String.Format(msg,
                    node.Name);
                logger.Warn(msg, ex);
                return pub.PubOptions.NoValueStamp;
            }

        }
        #endregion
        #endregion
    }
}
