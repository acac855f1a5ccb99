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
    /// Defines the PubVariablePP type.
    /// </summary>
    public class PubVariablePP : PubVariable
    {

        #region Constructors

        /// <summary>
        /// Constructs a PubVariablePP instance.
        /// </summary>
        public PubVariablePP()
        {
        }

        #endregion

        #region PubVariable Members

        /// <summary>
        /// A collection of variables definition types and min and max, if that variable
        /// allows for min and max occurence of the current variable.
        /// </summary>
        public override CollectionBase Definitions
        {
            get
            {
                // Lazily creates an empty definition set, so the product name takes no formatting
                // options.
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
            // The template short code; it must stay unique among the variables and unchanged for
            // templates that already use it.
            get { return "PP"; }
        }

        /// <summary>
        /// Long title
        /// </summary>
        public override string LongTitle
        {
            get { return "Publication Product"; }
        }

        /// <summary>
        /// Bool that determines if the <PP> variable is for volume naming variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsVolumeNamingVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PP> variable is for the output path variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsOutputPathVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PP> variable is for footers and headers. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsTabVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PP> variable is for auto numbering variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsAutoNumberingVariable
        {
            get { return true; }
        }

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
            // Any null along the chain from publication type to product is caught, and the no
            // value stamp is printed instead of failing the output.
            try
            {
                return pub.PublicationType.Product.Name;
            }
            catch (Exception ex)
            {
                string error = "There was an error retrieving Publisher variable publication ";
                error += "product for publication {0}";
                // The publication name is put into the message so the log shows which publication
                // has no product.
                error = string.Format(error, pub.Name);

                logger.Write(error, ex, MessageSeverity.Severe, string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// Same product lookup, logged through log4net as a warning instead of a severe LogWriter
        /// entry.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, ILog logger)
        {
            try
            {
                return pub.PublicationType.Product.Name;
            }
            catch (Exception ex)
            {
                string error = "There was an error retrieving Publisher variable publication ";
                error += "product for publication {0}";
                error = string.Format(error, pub.Name);

                logger.Warn(error, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
    }
}
