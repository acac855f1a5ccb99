using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.Exceptions
{
    /// <summary>
    /// Base exception
    /// </summary>
    public class BaseException : Exception
    {
        /// <summary>
        /// The unique error code.
        /// </summary>
        public virtual string ExceptionCode { get; internal set; }

        /// <summary>
        ///  Initialize a new instance of <see cref="BaseException"/> class.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public BaseException(string errorMessage)
            : base(errorMessage)
        {
            // The code is an empty string, never null, when only a message is given.
            this.ExceptionCode = string.Empty;
        }

        /// <summary>
        ///  Initialize a new instance of <see cref="BaseException"/> class.
        /// </summary>
        /// <param name="errorCode">The exception code.</param>
        /// <param name="errorMessage">The error message.</param>
        public BaseException(string errorCode, string errorMessage)
            : base(errorMessage)
        {
            this.ExceptionCode = errorCode;
        }
    }

    #region Dossier Management Exception
    /// <summary>
    /// The dossier search exception.
    /// </summary>
    public class DossierSearchException : BaseException
    {
        /// <summary>
        ///  Initialize a new instance of <see cref="DossierSearchException"/> class.
        /// </summary>
        /// <param name="errorCode">The exception code.</param>
        /// <param name="errorMessage">The error message.</param>
        public DossierSearchException(string errorCode, string errorMessage = "")
            : base(errorMessage)
        {
            // The code defaults to an empty string, so the message defaults too when omitted.
            this.ExceptionCode = errorCode;
        }
    }

    /// <summary>
    /// The advanced searach exception.
    /// </summary>
    public class AdvancedSeachException : BaseException
    {
        /// <summary>
        ///  Initialize a new instance of <see cref="AdvancedSeachException"/> class.
        /// </summary>
        /// <param name="errorCode">The exception code.</param>
        /// <param name="errorMessage">The error message.</param>
        public AdvancedSeachException(string errorCode, string errorMessage = "")
            : base(errorMessage)
        {
            this.ExceptionCode = errorCode;
        }
    }

    /// <summary>
    /// Advanced search fault
    /// </summary>
    [DataContract]
    public class AdvancedSearchFault : GenericFault
    {
        public AdvancedSearchFault(string message) : base(message) { }

        /// <summary>
        /// The code is set after the base constructor has set FaultCode to an empty string.
        /// </summary>
        public AdvancedSearchFault(string faultCode, string message) : base(message) { this.FaultCode = faultCode; }
    }

    /// <summary>
    /// The base service fault.
    /// </summary>
    [DataContract]
    public class BaseFault
    {
        /// <summary>
        /// Initialize a new instance of <see cref="BaseFault"/>.
        /// </summary>
        /// <param name="message">Thw message.</param>
        public BaseFault(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value> The message. </value>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value> The details. </value>
        [DataMember]
        public string Details { get; set; }
    }

    /// <summary>
    /// The dossier search fault.
    /// </summary>
    [DataContract]
    public class DossierSearchFault : GenericFault
    {
        /// <summary>
        /// Initialize a new instance of <see cref="DossierSearchFault"/>.
        /// </summary>
        /// <param name="message">The message.</param>
        public DossierSearchFault(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of <see cref="DossierSearchFault"/>.
        /// </summary>
        /// <param name="faultCode">The fault code.</param>
        /// <param name="message">The message.</param>
        public DossierSearchFault(string faultCode, string message) : base(message) { this.FaultCode = faultCode; }
    }

    /// <summary>
    /// The generic service fault.
    /// </summary>
    [DataContract]
    public class GenericFault : BaseFault
    {
        /// <summary>
        /// Initialize a new instance of <see cref="GenericFault"/>.
        /// </summary>
        /// <param name="message">The message.</param>
        public GenericFault(string message)
            : base(message)
        {
            this.FaultCode = string.Empty;
        }

        /// <summary>
        /// Initialize a new instance of <see cref="GenericFault"/>.
        /// </summary>
        /// <param name="faultCode">The fault code.</param>
        /// <param name="message">The message.</param>
        public GenericFault(string faultCode, string message)
            : base(message)
        {
            this.FaultCode = faultCode;
        }

        /// <summary>
        /// Gets or sets the fault code.
        /// </summary>
        /// <value>The fault code.</value>
        [DataMember]
        public string FaultCode { get; set; }
    }

    /// <summary>
    /// Invalid token fault
    /// </summary>
    [DataContract]
    public class InvalidTokenFault : BaseFault
    {
        /// <summary>
        /// Detailed error code.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        /// <param name="message">The message.</param>
        public InvalidTokenFault(string errorCode, string message) : base(message) { this.ErrorCode = errorCode; }

        /// <summary>
        /// Detailed error code.
        /// </summary>
        [DataMember]
        public string ErrorCode { get; set; }
    }
    #endregion

    /// <summary>
    /// Custom execption that handles the invalid password
    /// </summary>
    public class InvalidPasswordException : Exception
    {
        /// <summary>
        /// Initialize a new instance of <see cref="InvalidPasswordException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public InvalidPasswordException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of <see cref="InvalidPasswordException"/> class.
        /// </summary>
        public InvalidPasswordException() : base("Invalid user password") { }
    }

    /// <summary>
    /// Its default message is shown when no message is passed.
    /// </summary>
    public class NoPermissionException : Exception
    {
        /// <summary>
        /// Initialize a new instance of <see cref="NoPermissionException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public NoPermissionException(string message) : base(message) { }

        /// <summary>
        /// Initialize a new instance of <see cref="NoPermissionException"/> class.
        /// </summary>
        public NoPermissionException() : base("The Current user doesn't have permission to access. Please contact Administrator.") { }
    }

    /// <summary>
    /// Custom exception that handles the user is not login scenario.
    /// </summary>
    public class NotLoginException : Exception
    {
        /// <summary>
        /// Initialize a new instance of <see cref="NotLoginException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public NotLoginException(string message) : base(message) { }
    }
}
