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
    /// Variable to provide the module volume count.
    /// </summary>
    public class PubVariableMVC : PubVariable
    {
        #region Construction

        /// <summary>
        /// Constructor which sets the properties specific to a
        /// certain type of variable.
        /// <seealso cref="VELTATIA.TRS.Common.Core.Logic.PubVariable"/>
        /// </summary>
        public PubVariableMVC()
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
            // The collection is built on first read and cached in _definitions; the Eval methods
            // read _definitions directly, so they rely on this getter having run first or they
            // would index a null collection.
            get
            {
                if (_definitions == null)
                {
                    VariableDefinitionCollection coll = new VariableDefinitionCollection(this);
                    // NumberFormatVariableDefinition is the only definition here, so the lookups
                    // below by that type always find it at index 0.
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
                return "MVC";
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
                return "Module Volume Count";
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
        /// Prevents the MVC variable from being used in a hybrid publication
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
        /// volume count string. The Publisher engine determines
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
        /// <returns>The module volume count object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(Hashtable matchValues,
            IPageCounter counter,
            IPublication pub,
            ILogWriter logger)
        {
            // Hybrid output is rejected before any node access, so the warning is the only place
            // counter.PubNode is read in this branch.
            IPubOptions options = pub.PubOptions;
            // Hybrid publications cannot count number of volumes
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVC for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, counter.PubNode != null ? counter.PubNode.Name : String.Empty);
                logger.Write(msg, MessageSeverity.Warning, string.Empty);
                return options.NoValueStamp;
            }
            try
            {
                // Get module volume count
                int mvCount = counter.PubNode.GetModuleVolumeCount();
                // A count of -1 from GetModuleVolumeCount means no count could be found; it is
                // returned as the no-value marker rather than formatted as "-1".
                if (mvCount == -1)
                    return options.NoValueStamp;
                string mvCountStr = mvCount.ToString();
                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                // The raw count is passed as a string so the number format definition can rewrite
                // it, for example 3 as "III" if the match arguments ask for roman numerals.
                mvCountStr = def.FormatNumber(matchValues, mvCountStr, counter.PubNode, logger);
                return mvCountStr;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume count for node {0}";
                msg = String.Format(msg,
                    counter.PubNode != null ? counter.PubNode.Name : String.Empty);
                // Any failure, including a missing definition or null node, is logged as a warning
                // and turned into the no-value marker so publishing continues.
                logger.Write(msg, ex, MessageSeverity.Warning, String.Empty);
                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
        #region Eval PubNode

        /// <summary>
        /// Evaluates the PubNode object and returns the module volume
        /// count string. The Publisher engine determines what to do
        /// with this variable.
        /// </summary>
        /// <param name="matchValues">The regular expression Match
        /// arguments grouped in a hashtable. Ordinarily, if the
        /// 'argument' regular expression group is specified, this
        /// data is required in order to properly evaluate the
        /// variable.</param>
        /// <param name="node">Represents a node from within the
        /// current publication. This node will be used to return its
        /// module volume count.</param>
        /// <param name="pub">Represents the current publication. This
        /// will be passed to each variable.</param>
        /// <param name="logger">Represents the logging object used to
        /// log warnings and errors.</param>
        /// <returns>The module volume count object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(
            Hashtable matchValues,
            IPubNode node,
            IPublication pub,
            ILog logger)
        {
            // The hybrid check runs before the null test below, so the warning handles a null node
            // itself when reading its name.
            IPubOptions options = pub.PubOptions;
            // Hybrid publications cannot count number of volumes
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVC for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, node != null ? node.Name : String.Empty);
                logger.Warn(msg);
                return options.NoValueStamp;
            }
            try
            {
                // A null node yields the no-value marker without logging.
                if (node == null)
                    return options.NoValueStamp;
                int mvCount = node.GetModuleVolumeCount();
                if (mvCount == -1)
                    return options.NoValueStamp;
                string mvCountStr = mvCount.ToString();
                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                mvCountStr = def.FormatNumber(matchValues, mvCountStr, node, logger);
                return mvCountStr;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume count for node {0}";
                msg = String.Format(msg,
                    node.Name);
                logger.Warn(msg, ex);
                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
        #region Eval Volume

        /// <summary>
        /// Evaluates the Volume object and returns the module volume
        /// count string. The Publisher engine determines what to do
        /// with this variable.
        /// </summary>
        /// <param name="matchValues">The regular expression Match
        /// arguments grouped in a hashtable. Ordinarily, if the
        /// 'argument' regular expression group is specified, this
        /// data is required in order to properly evaluate the
        /// variable.</param>
        /// <param name="vol">Represents a volume from within the
        /// current publication. The start node of this volume will be
        /// used to determine its module volume count.</param>
        /// <param name="pub">Represents the current publication. This
        /// will be passed to each variable.</param>
        /// <param name="logger">Represents the logging object used to
        /// log warnings and errors.</param>
        /// <returns>The module volume count object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(
            Hashtable matchValues,
            IVolume vol,
            IPublication pub,
            ILog logger)
        {
            // The volume's start node stands for the whole volume when counting module volumes.
            IPubNode node = vol.StartNode;
            IPubOptions options = pub.PubOptions;
            // An empty volume has no start node, so the count cannot be computed and a warning is
            // logged.
            if (node == null)
            {
                string msg
                    = "Volume contains no nodes. Cannot calculate module volume count.";
                logger.Warn(msg);
                return options.NoValueStamp;
            }
            // Hybrid output is refused here, as volume variables are not allowed in a hybrid
            // publication.
            if (options.OutputType == OutputType.Hybrid)
            {
                string msg = "Variable MVC for node {0} could not be calculated.  This variable is referencing a volume in a hybrid publication type.  Using any volume variable is not allowed in a hybrid publication.  This variable will not be applied to the published output.";
                msg = String.Format(msg, node.Name);
                logger.Warn(msg);
                return options.NoValueStamp;
            }
            try
            {
                // node was already checked for null above, so this branch does not return here.
                if (node == null)
                    return options.NoValueStamp;
                int mvCount = node.GetModuleVolumeCount();
                // -1 means no count is available and is not passed to the formatter.
                if (mvCount == -1)
                    return options.NoValueStamp;

                string mvCountStr = mvCount.ToString();
                VariableDefinitionCollection defs = _definitions;
                NumberFormatVariableDefinition def =
                    (NumberFormatVariableDefinition)defs.GetWithType(typeof(NumberFormatVariableDefinition))[0];
                mvCountStr = def.FormatNumber(matchValues, mvCountStr, node, logger);

                return mvCountStr;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable module ";
                msg += "volume count for node {0}";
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
