using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Defines the PubVariablePC type.
    /// </summary>
    public class PubVariablePC : PubVariable
    {

        #region Constructors

        /// <summary>
        /// Constructs a new PubVariablePC
        /// </summary>
        public PubVariablePC()
        {
            // nothing for now
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method will be invoked by the VariableEvaluator.
        /// 
        /// If an error occurs in the method, an error is devised as follows: return the variable entity encapsulated with 
        /// angled braces and remove the identifier, the short code.  For example, if an error occurs when trying to 
        /// indentify the RV volume running head variable (&lt;RV&gt;), then nofing will be printed.  There should be no 
        /// way that this method can fail; it will just print the entity name.
        /// </summary>
        /// <param name="matchValues">A hashtable containing values for formatting identified in the {} braces (i.e. date format).</param>
        /// <param name="pub">The publication object.</param>
        /// <param name="logger">A reference to the current LogWriter.</param>
        /// <returns>A string of the value identified in the database or an error string, defined above.</returns>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, ILogWriter logger)
        {
            // The whole navigation from publication type to category name sits inside the try, so
            // a missing link anywhere in the chain ends in the catch and not in the evaluator.
            try
            {
                // The category name is returned as stored, with no formatting options read from
                // matchValues, so any brace values given with this variable are ignored.
                return pub.PublicationType.Product.Category.Name;
            }
            catch (Exception ex)
            {
                // The message is built before formatting, and pub.Name is read again here, so this
                // only succeeds when the publication itself is still readable.
                string error = "There was an error retrieving Publisher variable publication ";
                error += "category for publication {0}";
                error = string.Format(error, pub.Name);

                // Failures are logged as severe through the LogWriter path, while the ILog
                // overload below records the same failure only as a warning.
                logger.Write(error, ex, MessageSeverity.Severe, string.Empty);

                // On failure the configured no value stamp is printed in place of the category, so
                // headers, paths and volume names still receive a string.
                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// Second evaluation entry point with the same lookup, chosen when the evaluator supplies a
        /// log4net logger instead of an ILogWriter.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, ILog logger)
        {
            try
            {
                return pub.PublicationType.Product.Category.Name;
            }
            catch (Exception ex)
            {
                string error = "There was an error retrieving Publisher variable publication ";
                error += "category for publication {0}";
                error = string.Format(error, pub.Name);

                logger.Warn(error, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A collection of variables definition types and min and max, if that variable
        /// allows for min and max occurence of the current variable.
        /// </summary>
        public override CollectionBase Definitions
        {
            get
            {
                // The collection is created lazily and kept, so every later read returns the same
                // empty set of definitions.
                if (_definitions == null)
                    _definitions = new VariableDefinitionCollection(this);

                return _definitions;
            }

        }

        /// <summary>
        /// Identifier property
        /// </summary>
        public override string Identifier
        {
            // This short code is the name written between angle brackets in templates, so changing
            // it breaks existing templates that use it.
            get { return "PC"; }
        }

        /// <summary>
        /// Long title
        /// </summary>
        public override string LongTitle
        {
            get { return "Publication Category"; }
        }

        /// <summary>
        /// Bool value that indicates wether this property is a volume naming variable.
        /// </summary>
        public override bool IsVolumeNamingVariable
        {
            // Category is allowed in volume names, output paths, headers and footers, and auto
            // numbering, so its value must suit all of these uses.
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PC> variable is for the output path variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsOutputPathVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PC> variable is for footers and headers variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsTabVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PC> variable is for auto numbering variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsAutoNumberingVariable
        {
            get { return true; }
        }
        #endregion
    }
}
