/*
 * Supplies the publication status as a variable value and is flagged for output paths, tabs and
 * auto numbering. Definitions lazily creates an empty collection, as the status takes no
 * formatting options. Both Eval overloads read IPublication.PublicationStatus. Each returns the
 * publication's no-value stamp when StringHelper.IsNullOrEmpty reports the status empty. They
 * differ only in the logger type and the severity used when an exception is caught.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariablePS : PubVariable
    {
        #region Constructor

        public PubVariablePS()
        { 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first read and cached; no definitions are added to it.
        /// </summary>
        public override CollectionBase Definitions
        {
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

        public override string Identifier
        {
            get { return "PS"; }
        }

        public override string LongTitle
        {
            get { return "Publication Status"; }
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

        /// <summary>
        /// This overload logs failures through ILogWriter at error severity, then returns the
        /// no-value stamp instead of propagating the exception.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues,
            IPublication pub,
            ILogWriter logger)
        {
            try
            {
                // A missing status is reported as the configured no-value stamp rather than as
                // empty text.
                if (StringHelper.IsNullOrEmpty(
                    pub.PublicationStatus, true))
                    return pub.PubOptions.NoValueStamp;

                return pub.PublicationStatus;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable publication status";
                logMessage += "for publication {0}.";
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
        private string Eval(Hashtable matchValues, IPublication pub,
            ILog logger)
        {
            // Same check and result as the ILogWriter overload. Only the failure path differs: it
            // logs through log4net's Warn, at warning level instead of error.
            try
            {
                if (StringHelper.IsNullOrEmpty(
                    pub.PublicationStatus, true))
                    return pub.PubOptions.NoValueStamp;

                return pub.PublicationStatus;
            }
            catch (Exception ex)
            {
                string logMessage = "There was an error retrieving Publisher variable publication status";
                logMessage += "for publication {0}";
                logMessage = string.Format(logMessage, pub.Name);

                logger.Warn(logMessage, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }

        #endregion
    }
}
