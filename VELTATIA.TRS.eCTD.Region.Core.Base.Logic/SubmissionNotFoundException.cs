/*
 * Exception for a sequence that cannot be found within an application. The message names the
 * sequence first and then the application, and both values are kept in private fields.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    internal class SubmissionNotFoundException : Exception 
    {
        #region Members

        private readonly string _application = null;
        private readonly ISequenceNumber _sequence = null;

        #endregion

        #region Constructors

        public SubmissionNotFoundException(string application, ISequenceNumber sequence) : base(string.Format("Submission '{0}' not found in application '{1}'", sequence, application))
        {
            _application = application;
            _sequence = sequence;
        }

        #endregion

    }
}
