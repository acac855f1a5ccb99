using log4net;
using System;
using System.Reflection;
using System.ServiceModel;
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Entity.Exceptions;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.Common.Service
{
    /// <summary>
    /// Base of the viewer services. CurrentUser is the user of the request the service serves
    /// (from IAuthenticationService) unless a caller sets it; without one, ProcessInvalidToken runs. ProcessServiceOperationCompleted is
    /// where a service releases what it held for that user.
    /// </summary>
    public abstract class BaseService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private TrsVwrUser _currentUser;

        public TrsVwrUser CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = DIContainerAccess.Instance.Resolve<IAuthenticationService>().User as TrsVwrUser;
                    if (_currentUser == null)
                    {
                        ProcessInvalidToken("No signed-in viewer user");
                    }
                }
                return _currentUser;
            }
            set { _currentUser = value; }
        }

        /// <summary>
        /// Called when the request carries no valid token. Services that also serve the
        /// background jobs (which run without a request) only note it.
        /// </summary>
        protected virtual void ProcessInvalidToken(string additionMessage = "")
        {
            Log.Warn("Token is invalid. " + additionMessage + ".");
        }

        /// <summary>
        /// The fault a service operation answers an unexpected error with: the error's message,
        /// no fault code.
        /// </summary>
        protected FaultException ProcessException<TFault>(Exception ex, string methodName) where TFault : GenericFault
        {
            Log.Error("Cannot process " + methodName + ".", ex);
            var fault = (TFault)Activator.CreateInstance(typeof(TFault), ex.Message);
            return new FaultException<TFault>(fault, new FaultReason(ex.Message));
        }

        /// <summary>
        /// The fault a service operation answers one of its known errors with: the error's code
        /// becomes the fault code, so the caller can tell the cases apart.
        /// </summary>
        protected FaultException ProcessException<TFault, TException>(TException ex, string methodName)
            where TFault : GenericFault
            where TException : BaseException
        {
            Log.Error("Cannot process " + methodName + ".", ex);
            var fault = (TFault)Activator.CreateInstance(typeof(TFault), ex.ExceptionCode, ex.Message);
            return new FaultException<TFault>(fault, new FaultReason(ex.Message));
        }

        protected virtual void ProcessServiceOperationCompleted()
        {
            _currentUser = null;
        }
    }
}
