/*
 * Exception for an application that cannot be found. The application name is put in the message
 * and also kept in a protected field.
 */
using System;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    internal class ApplicationNotFoundException : Exception
    {
        #region Members

        protected readonly string _application = null;

        #endregion

        #region Constructors

        public ApplicationNotFoundException(string application) : base(string.Format("Application '{0}' not found", application))
        {
            _application = application;
        }

        #endregion
    }
}
