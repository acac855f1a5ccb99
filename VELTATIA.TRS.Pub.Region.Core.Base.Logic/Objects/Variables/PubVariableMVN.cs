using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Variable to provide the module volume number.
    /// </summary>
    public class PubVariableMVN : PubVariable
    {
        #region Construction

        /// <summary>
        /// Constructor which sets the properties specific to a
        /// certain type of variable.
        /// <seealso cref="VELTATIA.TRS.Common.Core.Logic.PubVariable"/>
        /// </summary>
        public PubVariableMVN()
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
            // Built on first read; the Eval methods use _definitions directly and depend on this
            // having run.
            get
            {
                if (_definitions == null)
                {
                    VariableDefinitionCollection coll = new VariableDefinitionCollection(this);
                    // The single NumberFormatVariableDefinition is what the Eval methods fetch at
                    // index 0.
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
                return "MVN";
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
                return "Module Volume Number";
            }
        }

        #endregion
        #region IsVolumeNamingVariable

        /// <summary>
        /// Used to determine whether this variable can be used
        /// in a volume title.  The ability to check whether this
        /// variable is valid in a volume title makes it possible
        /// to warn the Publisher user that the variable can only
        /// be placed in the body of the publication or a header
        /// or footer.
        /// </summary>
        public override bool IsVolumeNamingVariable
        {
            get
            {
                return true;
            }
        }

        #endregion
        #region IsHybridVariable
        /// <summary>
        /// Prevents the MVN variable from being used in a hybrid publication
        /// </summary>
        public override bool IsHybridVariable
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region IsAutoNumberingVariable

        /// <summary>
        /// Used to determine whether this variable can be used
        /// in a node's AutoNumberFormat property, which means
        /// the "levelx" syntax can be used in the auto numbering
        /// format.
        /// </summary>
        public override bool IsAutoNumberingVariable
        {
            get
            {
                return true;
            }
        }

        #endregion
        #endregion
        #region PubVariableEvaluationMethods
        #region Eval Page Counter

        /// <summary>
        /// Evaluates the PageCounter object and returns the module
        /// volume number string. The Publisher engine determines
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
        /// <returns>The module volume number object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(Hashtable matchValues,
            IPageCounter counter,
            IPublication pub,
            ILogWriter logger)
        {
            // Hybrid output is refused before the volume number is read; the logged message names
            // the variable MVNR, not MVN.
            IPubOptions options = pub.PubOptions;
            // Hybrid publications cannot count number of volumes
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVNR for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, counter.PubNode != null ? counter.PubNode.Name : String.Empty);
                logger.Write(msg, MessageSeverity.Warning, string.Empty);
                return options.NoValueStamp;
            }
            try
            {
                // Unlike the node overloads, a counter value of -1 is not screened out here and is
                // formatted as given.
                string s = Convert.ToString(counter.ModuleVolumeNumber);
                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                // The number is formatted by the definition chosen in the match arguments, for
                // example 2 as "ii".
                s = def.FormatNumber(matchValues, s, counter.PubNode, logger);
                return s;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume number for node {0}";
                msg = String.Format(msg,
                    counter.PubNode != null ? counter.PubNode.Name : String.Empty);
                // Failures are logged as warnings and give the no-value marker so the document
                // still publishes.
                logger.Write(msg, ex, MessageSeverity.Warning, String.Empty);
                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
        #region Eval PubNode

        /// <summary>
        /// Evaluates the PubNode object and returns the module
        /// volume number string. The Publisher engine determines
        /// what to do with this variable.
        /// </summary>
        /// <param name="matchValues">The regular expression Match
        /// arguments grouped in a hashtable. Ordinarily, if the
        /// 'argument' regular expression group is specified, this
        /// data is required in order to properly evaluate the
        /// variable.</param>
        /// <param name="node">Represents a node from within the
        /// current publication. This node will be used to return its
        /// module volume number.</param>
        /// <param name="pub">Represents the current publication. This
        /// will be passed to each variable.</param>
        /// <param name="logger">Represents the logging object used to
        /// log warnings and errors.</param>
        /// <returns>The module volume number object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(
            Hashtable matchValues,
            IPubNode node,
            IPublication pub,
            ILog logger)
        {
            // The hybrid check comes first, so the warning handles a null node itself when
            // reading its name.
            IPubOptions options = pub.PubOptions;
            // Hybrid publications cannot count number of volumes
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVNR for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, node != null ? node.Name : String.Empty);
                logger.Warn(msg);
                return options.NoValueStamp;
            }
            try
            {
                if (node == null)
                    return options.NoValueStamp;
                // The volume number is compared as text; "-1" is how an unknown number shows after
                // ToString.
                string startVolNum = node.GetModuleVolumeNumber().ToString();
                if (startVolNum == "-1")
                    return options.NoValueStamp;
                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                startVolNum = def.FormatNumber(matchValues, startVolNum, node, logger);
                return startVolNum;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume number for node {0}";
                msg = String.Format(msg,
                    node.Name);
                logger.Warn(msg, ex);
                return pub.PubOptions.NoValueStamp;
            }

        }

        #endregion
        #region Eval Volume

        /// <summary>
        /// Evaluates the Volume object and returns the module
        /// volume number string. The Publisher engine determines
        /// what to do with this variable.
        /// </summary>
        /// <param name="matchValues">The regular expression Match
        /// arguments grouped in a hashtable. Ordinarily, if the
        /// 'argument' regular expression group is specified, this
        /// data is required in order to properly evaluate the
        /// variable.</param>
        /// <param name="vol">Represents a volume from within the
        /// current publication. The start node of this volume will be
        /// used to determine its module volume number.</param>
        /// <param name="pub">Represents the current publication. This
        /// will be passed to each variable.</param>
        /// <param name="logger">Represents the logging object used to
        /// log warnings and errors.</param>
        /// <returns>The module volume number object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(
            Hashtable matchValues,
            IVolume vol,
            IPublication pub,
            ILog logger)
        {
            // The start node represents the volume; its module volume number is the one reported.
            IPubNode node = vol.StartNode;
            IPubOptions options = pub.PubOptions;
            // An empty volume has no start node, so a warning is logged and no number is produced.
            if (node == null)
            {
                string msg
                    = "Volume contains no nodes. Cannot calculate module volume number.";
                logger.Warn(msg);
                return options.NoValueStamp;
            }
            // Hybrid output is refused here, as volume variables are not allowed in a hybrid
            // publication.
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVNR for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, node.Name);
                logger.Warn(msg);
                return options.NoValueStamp;
            }
            try
            {
                // node is known to be non-null here, so this return is not reached.
                if (node == null)
                    return options.NoValueStamp;
                string startVolNum = node.GetModuleVolumeNumber().ToString();
                // An unknown volume number, shown as "-1", is not formatted.
                if (startVolNum == "-1")
                    return options.NoValueStamp;

                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                startVolNum = def.FormatNumber(matchValues, startVolNum, node, logger);

                return startVolNum;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume number for node {0}";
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
