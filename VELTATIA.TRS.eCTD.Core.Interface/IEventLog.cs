/*
 * Declares logging for compile, import, clone, archive and validation work. Each area has error
 * and warning methods that take a subject and a composite format string, most with an overload
 * that also takes an exception. ProcessLog records an entry with an explicit AgentProcessType and
 * ErrorType and returns an IProcessLog. HandleMessageException turns an exception for a named
 * function into a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IEventLog
    {
        IServiceHelper ServiceHelper { get; }
        void CompileError(IIdObject subject, string format, params object[] args);
        void CompileError(IIdObject subject, Exception exception, string format, params object[] args);
        void CompileWarning(IIdObject subject, string format, params object[] args);
        void CompileWarning(IIdObject subject, Exception exception, string format, params object[] args);
        void ImportError(IIdObject subject, string format, params object[] args);
        void ImportError(IIdObject subject, Exception exception, string format, params object[] args);
        /// <summary>
        /// ImportWarning, like CloneWarning below, has only the format-string form and no exception
        /// overload.
        /// </summary>
        void ImportWarning(IIdObject subject, string format, params object[] args);
        void CloneError(IIdObject subject, string format, params object[] args);
        void CloneError(IIdObject subject, Exception exception, string format, params object[] args);
        void CloneWarning(IIdObject subject, string format, params object[] args);
        void ArchiveError(IIdObject subject, string format, params object[] args);
        void ArchiveError(IIdObject subject, Exception exception, string format, params object[] args);
        void ArchiveWarning(IIdObject subject, string format, params object[] args);
        void ArchiveWarning(IIdObject subject, Exception exception, string format, params object[] args);
        void ValidationWarning(IIdObject subject, string format, params object[] args);
        void ValidationWarning(IIdObject subject, Exception exception, string format, params object[] args);
        IProcessLog ProcessLog( IIdObject subject, AgentProcessType processType, ErrorType errorType, Exception exception, string format, params object[] args);
        /// <summary>
        /// This overload adds a leafID string before the params args, so a string passed right
        /// after format binds to leafID here rather than going into args.
        /// </summary>
        IProcessLog ProcessLog( IIdObject subject, AgentProcessType processType, ErrorType errorType, Exception exception, string format, string leafID, params object[] args);
        /// <summary>
        /// Log is the only member whose params are string[] rather than object[], so non-string
        /// values must be converted before the call.
        /// </summary>
        void Log(IIdObject subject, string format, params string[] args);
        string HandleMessageException(string functionName, Exception exception);
        void ValidationError(IIdObject subject, string format, params object[] args);
        void ValidationError(IIdObject subject, Exception exception, string format, params object[] args);
    }
}
