using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Defines the PubVariablePPC type.
    /// </summary>
    public class PubVariablePPC : PubVariable
    {

        #region Constructors

        /// <summary>
        /// Constructs a new PubVariablePPC
        /// </summary>
        public PubVariablePPC()
        {
        }

        #endregion

        #region 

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
                    VariableDefinitionCollection collection = new VariableDefinitionCollection(this);
                    // The number format definition is the only entry; Eval takes it at index 0
                    // through the field.
                    collection.Add(new NumberFormatVariableDefinition());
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
            get { return "PPC"; }
        }

        /// <summary>
        /// Long title
        /// </summary>
        public override string LongTitle
        {
            get { return "Publication Page Count"; }
        }

        /// <summary>
        /// Bool value that indicates wether this property is a page variable.
        /// </summary>
        public override bool IsPageVariable
        {
            // This is a page variable and not a DMS variable, so its value comes from volume page
            // counts known at publication time.
            get { return true; }
        }

        /// <summary>
        /// Override the <i>IsDmsVariable</i> property.
        /// </summary>
        public override bool IsDmsVariable
        {
            get
            {
                return false;
            }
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
                // Sums the pages of all volumes; with no volumes the result is "0", for example
                // volumes of 12 and 30 pages give "42".
                int pageCount = 0;
                // The cast to Volume happens on each item, so an item of another type throws and
                // the no value stamp is printed.
                foreach (Volume volume in pub.Volumes)
                {
                    pageCount += volume.PageCount;
                }
                string pageCountString = pageCount.ToString();

                // The field is read directly, so Definitions must have been read first or the
                // lookup throws and the catch runs.
                VariableDefinitionCollection dCollection = _definitions;
                NumberFormatVariableDefinition nfvd = dCollection.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
                // The count is passed as a string together with pub and logger, so the formatter
                // can log its own problems.
                pageCountString = nfvd.FormatNumber(matchValues, pageCountString, pub, logger);
                return pageCountString;



            }
            catch (Exception ex)
            {
                string error = "There was an error retrieving Publisher variable publication ";
                error += "page count for publication {0}";
                error = string.Format(error, pub.Name);

                logger.Write(error, ex, MessageSeverity.Severe, string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }


        #endregion

    }
}
