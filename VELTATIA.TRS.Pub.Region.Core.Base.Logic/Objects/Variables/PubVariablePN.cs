using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{/// <summary>
 /// Defines the PubVariablePN type.
 /// </summary>
    public class PubVariablePN : PubVariable
    {

        #region Constructors

        /// <summary>
        /// Constructs a PubVariablePN instance.
        /// </summary>
        public PubVariablePN()
        {
        }
        #endregion

        /// <summary>
        /// A collection of variables definition types and min and max, if that variable
        /// allows for min and max occurence of the current variable.
        /// </summary>
        public override CollectionBase Definitions
        {
            get
            {
                if (_definitions == null)
                {
                    // No definitions are registered, so no brace options affect the name that is
                    // printed.
                    _definitions = new VariableDefinitionCollection(this);
                }

                return _definitions;
            }
        }

        /// <summary>
        /// Identifier property
        /// </summary>
        public override string Identifier
        {
            get { return "PN"; }
        }

        /// <summary>
        /// Long title
        /// </summary>
        public override string LongTitle
        {
            get { return "Publication Name"; }
        }

        /// <summary>
        /// Bool that determines if the <PN> variable is for volume naming variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsVolumeNamingVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PN> variable is for footers and headers variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsTabVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PN> variable is for output path variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsOutputPathVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PN> variable is for auto numbering variable. If the value is false, it is a RegEx variable.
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
            try
            {
                // The name is returned as stored, even when it is null or empty.
                return pub.Name;
            }
            catch (Exception ex)
            {
                // pub.Name is not read again in this message, unlike the other variables, because
                // reading the name is the step that failed.
                string error = "There was an error retrieving Publisher variable publication ";
                error += "name for this publication.  If you are seeing this error, there is probably";
                error += " massive database corruption of this publication.";

                logger.Write(error, ex, MessageSeverity.Severe, string.Empty);

                // If pub itself is null, this line throws as well, so the exception leaves the
                // method.
                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// log4net overload; it returns the same value and only logs the failure as a warning.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, ILog logger)
        {
            try
            {
                return pub.Name;
            }
            catch (Exception ex)
            {
                string error = "There was an error retrieving Publisher variable publication ";
                error += "name for this publication.  If you are seeing this error, there is probably";
                error += " massive database corruption of this publication.";

                logger.Warn(error, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }
    }
}
