using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Variable to provide the new line.
    /// </summary>
    public class PubVariableNL : PubVariable
    {
        #region Construction

        /// <summary>
        /// Constructor which sets the properties specific to a
        /// certain type of variable.
        /// <seealso cref="VELTATIA.TRS.Common.Core.Logic.PubVariable"/>
        /// </summary>
        public PubVariableNL()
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
            // No definitions are added; the new line takes no arguments.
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
                return "NL";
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
                return "New Line";
            }
        }

        #endregion

        #region IsTableVariable

        /// <summary>
        /// Used to determine whether this variable can be used
        /// within a table.  The ability to determine this now
        /// means that after all documents have been published,
        /// tables will be processed, and will check for the
        /// variables in use within the tables.
        /// Using this mechanism, the Publisher engine can warn
        /// the user if they are using variables within tables
        /// where they are not supported, and can also optimize
        /// the document processing time by only running the
        /// table processor if tables were found that are using
        /// variables.
        /// </summary>
        public override bool IsTableVariable
        {
            get
            {
                return false;
            }
        }

        #endregion
        #region IsDmsVariable

        /// <summary>
        /// Indicates whether this variable type is a DMS-type
        /// variable.  DMS variable types are not true variables,
        /// in that they are usually used to interact with the
        /// FirstDoc DMS for retrieving Title and Creation Date
        /// values, amoung others.
        /// </summary>
        public override bool IsDmsVariable
        {
            get
            {
                return false;
            }
        }

        #endregion
        #region IsDocumentBookmarkVariable

        /// <summary>
        /// Indicates whether this variable type represents a
        /// Word Bookmark, which allows a variable to indicate
        /// the location of a particular Word bookmark.  When an
        /// instance of such a variable is used in a Word
        /// header or footer, that bookmark value can be retrieved.
        /// <para />
        /// For an example of its usage, please see the
        /// document variable.
        /// </summary>
        public override bool IsDocumentBookmarkVariable
        {
            get
            {
                return false;
            }
        }

        #endregion
        #region IsCrossReferenceVariable

        /// <summary>
        /// Indicates whether this variable type represents a
        /// cross-reference, meaning it will refer to an external
        /// location for its value.  If true, this type is configurable
        /// and substitutable by a VariablePromoter object.
        /// <para />
        /// Examples of this type of variable are the XMLContent and Clip.
        /// </summary>
        public override bool IsCrossReferenceVariable
        {
            get
            {
                return false;
            }
        }

        #endregion
        #endregion
        #region PubVariableEvaluationMethods
        #region Eval
        /// <summary>
        /// Returns the string that represents a new line.
        /// </summary>
        /// <returns>The new line string of the environment.</returns>
        [PubVariableEvaluationMethod]
        private String Eval()
        {
            // The line break is the one of the environment running the publish, "\r\n" on Windows.
            return System.Environment.NewLine;
        }
        #endregion
        #endregion
    }
}
