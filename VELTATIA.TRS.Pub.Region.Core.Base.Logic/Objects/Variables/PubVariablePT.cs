/*
 * Supplies the name of the publication's type as a variable value and is flagged for volume
 * naming, output paths, tabs and auto numbering. Definitions lazily creates an empty collection.
 * Both Eval overloads return PublicationType.Name directly. An exception, such as a null
 * PublicationType, is logged and replaced by the no-value stamp. The overloads differ only in
 * whether they log through ILogWriter at error severity or through log4net as a warning.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariablePT : PubVariable
    {
        #region Constructor

        public PubVariablePT()
        { 
        }

        #endregion

        #region Properties

        /// <summary>
        /// The null-coalescing assignment creates the collection on the first read and returns the
        /// cached instance afterwards.
        /// </summary>
        public override CollectionBase Definitions
        {
            get { return (_definitions ?? 
                    (_definitions = 
                    new VariableDefinitionCollection(this))); 
            }
        }

        public override string Identifier
        {
            get { return "PT"; }
        }

        public override string LongTitle
        {
            get { return "Publication Type"; }
        }

        public override bool IsVolumeNamingVariable
        {
            get { return true; }
        }

        public override bool IsOutputPathVariable
        {
            get { return true; }
        }

        public override bool IsTabVariable
        {
            get { return true; }
        }

        public override bool IsAutoNumberingVariable
        {
            get { return true; }
        }

        #endregion

        #region Eval

        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, ILogWriter logger)
        {
            try
            {
                // No empty check is made here, so a null or empty type name is returned as it is
                // rather than as the no-value stamp.
                return pub.PublicationType.Name;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable publication ";
                logMessage += "type for publication {0}";
                logMessage = string.Format(logMessage, pub.Name);

                logger.Write(logMessage, ex, MessageSeverity.Error,
                    string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// For legacy purposes only.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, ILog logger)
        {
            // Legacy overload taking a log4net ILog; the lookup is identical and failures are
            // logged as warnings.
            try
            {
                return pub.PublicationType.Name;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable publication ";
                logMessage += "type for publication {0}";
                logMessage = string.Format(logMessage, pub.Name);

                logger.Warn(logMessage, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
    }
}
