using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions;
using log4net;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Defines the PubVariablePD type.
    /// </summary>
    public class PubVariablePD : PubVariable
    {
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
                    // The date format definition is registered here, and both Eval overloads read
                    // _definitions directly, so they depend on this getter having run first.
                    VariableDefinitionCollection collection = new VariableDefinitionCollection(this);
                    collection.Add(new DateFormatVariableDefinition());
                    _definitions = collection;
                }

                return _definitions;
            }
        }

        /// <summary>
        /// Identifier property
        /// </summary>
        public override string Identifier
        {
            get { return "PD"; }
        }

        /// <summary>
        /// Long title
        /// </summary>
        public override string LongTitle
        {
            get { return "Published Date"; }
        }

        /// <summary>
        /// Bool that determines if the <PD> variable is for the output path variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsOutputPathVariable
        {
            get { return true; }
        }

        /// <summary>
        /// Bool that determines if the <PD> variable is for main headers and footers variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsTabVariable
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
        private string Eval(Hashtable matchValues, JobQueue job, IPublication pub, ILogWriter logger)
        {
            try
            {
                // The field is read, not the Definitions property, so if _definitions is still
                // null the lookup throws and the outer catch prints the no value stamp.
                VariableDefinitionCollection dCollection = _definitions;
                // Index 0 assumes exactly one date format definition is registered, which this
                // getter guarantees.
                DateFormatVariableDefinition dfvd = dCollection.GetWithType(typeof(DateFormatVariableDefinition))[0] as DateFormatVariableDefinition;
                // The inner try separates a bad format string from a missing job or data model, so
                // only formatting errors fall back to a plain date.
                try
                {
                    // When the data model has no creation date, the current time is used, so the
                    // printed date depends on when evaluation runs.
                    return dfvd.GetDateFormatString(matchValues, job.DataModel.CreationDate ?? DateTime.Now);
                }
                catch (Exception ex)
                {
                    string error = "There was an error trying to format the date string with given format variable.";
                    error += "Date format string might be incorrectly formatted.  Please refer to {0} for ";
                    error += "date formatting reference. Attempting printing to standard short date format string.";
                    error = string.Format(error, "http://msdn.microsoft.com/en-us/library/97x6twsz.aspx");
                    logger.Write(error, ex, MessageSeverity.Severe, null);

                    // The fallback repeats the same null rule and prints the short date of the
                    // current culture, for example 3/14/2024 under en-US.
                    return (job.DataModel.CreationDate ?? DateTime.Now).ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers failures such as a null job, data model or definition;
                // the date is then replaced by the no value stamp.
                string error = "There was an error retrieving Publisher variable publication ";
                error += "date for publication {0}.";
                error = string.Format(error, pub.Name);

                logger.Write(error, ex, MessageSeverity.Severe, string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// Same logic as the overload above, but log4net records both failures as warnings instead
        /// of severe entries.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, JobQueue job, IPublication pub, ILog logger)
        {
            try
            {
                VariableDefinitionCollection dCollection = _definitions;
                DateFormatVariableDefinition dfvd = dCollection.GetWithType(typeof(DateFormatVariableDefinition))[0] as DateFormatVariableDefinition;
                try
                {
                    return dfvd.GetDateFormatString(matchValues, job.DataModel.CreationDate ?? DateTime.Now);
                }
                catch (Exception ex)
                {
                    string error = "There was an error trying to format the date string with given format variable.";
                    error += "Date format string might be incorrectly formatted.  Please refer to {0} for ";
                    error += "date formatting reference. Attempting printing to standard short date format string.";
                    error = string.Format(error, "http://msdn.microsoft.com/en-us/library/97x6twsz.aspx");
                    logger.Warn(error, ex);

                    return (job.DataModel.CreationDate ?? DateTime.Now).ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                string error = "There was an error retrieving Publisher variable publication ";
                error += "date for publication {0}.";
                error = string.Format(error, pub.Name);

                logger.Warn(error, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }
    }
}
