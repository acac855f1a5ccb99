using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Variable to provide the node title.
    /// </summary>
    public class PubVariableNT : PubVariable
    {
        #region Construction

        /// <summary>
        /// Constructor which sets the properties specific to a
        /// certain type of variable.
        /// <seealso cref="VELTATIA.TRS.Common.Core.Logic.PubVariable"/>
        /// </summary>
        public PubVariableNT()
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
            // Built empty on first read; the title needs no formatting definitions.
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

        #endregion
        #region IsTabVariable

        /// <summary>
        /// Indicates whether this variable must be included
        /// in the first line of a paragraph. Setting this property
        /// to true will trick the Publisher engine into thinking
        /// the variable type is something like the date or time variable
        /// which need to be in the first line of a paragraph.
        /// </summary>
        public override bool IsTabVariable
        {
            // Returning true makes the engine keep this variable in the first line of a paragraph.
            get
            {
                return true;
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
                return "NT";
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
                return "Node Title";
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
        #endregion
        #region PubVariableEvaluationMethods
        #region Eval Page Counter

        /// <summary>
        /// Evaluates the PageCounter object and returns the node title
        /// string. The Publisher engine determines what to do with this
        /// variable.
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
        /// <returns>The node title object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(Hashtable matchValues,
            IPageCounter counter,
            IPublication pub,
            ILogWriter logger)
        {
            try
            {
                // The node's Name is used as its title and is returned as is, even when empty.
                return counter.PubNode.Name;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable node title";
                msg += "for the current node with database ID {0}";
                // The log names the node by database ID, since reading its name may be what
                // failed.
                msg = String.Format(msg,
                    counter.PubNode.ID.ToString());
                logger.Write(msg, ex, Common.Data.Interface.Enums.MessageSeverity.Warning, String.Empty);
                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
        #region Eval PubNode

        /// <summary>
        /// Evaluates the PubNode object and returns the node title string.
        /// The Publisher engine determines what to do with this
        /// variable.
        /// </summary>
        /// <param name="matchValues">The regular expression Match
        /// arguments grouped in a hashtable. Ordinarily, if the
        /// 'argument' regular expression group is specified, this
        /// data is required in order to properly evaluate the
        /// variable.</param>
        /// <param name="node">Represents a node from within the
        /// current publication. This node will be used to return its
        /// title.</param>
        /// <param name="pub">Represents the current publication. This
        /// will be passed to each variable.</param>
        /// <param name="logger">Represents the logging object used to
        /// log warnings and errors.</param>
        /// <returns>The node title object.</returns>
        [PubVariableEvaluationMethod]
        private String Eval(
            Hashtable matchValues,
            IPubNode node,
            IPublication pub,
            ILog logger)
        {
            try
            {
                // A null node gives the no-value marker without logging.
                if (node == null)
                    return pub.PubOptions.NoValueStamp;
                return node.Name;
            }
            catch (Exception ex)
            {
                string msg = "There was an error retrieving Publisher variable node title";
                msg += "for the current node with database ID {0}";
                msg = String.Format(msg,
                    node.ID);
                logger.Warn(msg, ex);
                return pub.PubOptions.NoValueStamp;
            }       
        }
        #endregion
        #endregion
    }
}
