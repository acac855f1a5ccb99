/*
 * Turns exceptions raised while compiling, cloning or archiving an object into error entries on
 * the injected IEventLog. Each method tests the exception's runtime type in a fixed order. It then
 * picks a message key and builds that key's format arguments from the exception's data. Subject,
 * exception, key and arguments go to the logger method with the same name. Exceptions of any other
 * type produce no log entry. All three methods are virtual, so a subclass can override them.
 */
namespace VELTATIA.TRS.eCTD.Core.Base
{
    using System;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using VELTATIA.TRS.eCTD.Core.Base.Dms;
    using VELTATIA.TRS.eCTD.Core.Interface;

    public class ExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// Set only by the constructor and never null-checked, so a null logger fails on the first
        /// matched exception.
        /// </summary>
        private IEventLog _logger;

        public ExceptionHandler(IEventLog logger)
        {
            this._logger = logger;
        }

        /// <summary>
        /// Only this method also handles FileNotFoundException; clone and archive errors of that
        /// type are not logged.
        /// </summary>
        public virtual void CompileError(VELTATIA.TRS.Common.Data.Interface.IIdObject subject, Exception exception)
        {
            if (exception is LoginFailedException)
            {
                LoginFailedException ex = (LoginFailedException)exception;
                // The number at the end of each key matches the length of the argument array: one
                // volume name here.
                this._logger.CompileError(subject, exception, "Error.Dms.Login.Failed.1", new object[] { ex.Volume.Name });
            }
            else if (exception is FileNotFoundException)
            {
                FileNotFoundException ex = (FileNotFoundException)exception;
                // Three arguments for a key ending in 3: object id, the labels formatted by
                // LabelHelper, and the volume object itself rather than its name.
                this._logger.CompileError(subject, exception, "Error.Dms.File.NotFound.3", new object[] { ex.ObjectId, new LabelHelper().ToString(ex.Labels), ex.Volume });
            }
            else if (exception is OutOfMemoryException)
            {
                // HandleMessageException builds the text that becomes the key's single argument;
                // this call passes the type name as its label, while the other methods pass their
                // own method names.
                string exceptionMessage = _logger.HandleMessageException("OutOfMemoryException", exception);
                this._logger.CompileError(subject, exception, "Error.Exception.OutOfMemory.1", new object[] { exceptionMessage });
            }
        }

        public virtual void CloneError(VELTATIA.TRS.Common.Data.Interface.IIdObject subject, Exception exception)
        {
            if (exception is LoginFailedException)
            {
                LoginFailedException ex = (LoginFailedException)exception;
                this._logger.CloneError(subject, exception, "Error.Dms.Login.Failed.1", new object[] { ex.Volume.Name });
            }
            else if (exception is OutOfMemoryException)
            {
                string exceptionMessage = _logger.HandleMessageException("CloneError", exception);
                this._logger.CloneError(subject, exception, "Error.Exception.OutOfMemory.1", new object[] { exceptionMessage});
            }
        }

        public virtual void ArchiveError(VELTATIA.TRS.Common.Data.Interface.IIdObject subject, Exception exception)
        {
            if (exception is LoginFailedException)
            {
                LoginFailedException ex = (LoginFailedException)exception;
                this._logger.ArchiveError(subject, exception, "Error.Dms.Login.Failed.1", new object[] { ex.Volume.Name });
            }
            else if (exception is OutOfMemoryException)
            {
                string exceptionMessage = _logger.HandleMessageException("ArchiveError", exception);
                this._logger.ArchiveError(subject, exception, "Error.Exception.OutOfMemory.1", new object[] { exceptionMessage });
            }
        }
    }
}
