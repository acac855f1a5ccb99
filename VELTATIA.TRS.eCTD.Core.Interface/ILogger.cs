/*
 * Extends ITrsLogger with instance creation, per-type initialization, warning and log methods that
 * take composite format strings, an exception overload of Log, and a method returning an
 * ISubmissionBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Configuration.Base.eCTD;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ILogger : VELTATIA.TRS.Common.Logging.Interface.ITrsLogger
    {
        void CreateInstance();
        /// <summary>
        /// This takes a Type, as ILogManager.GetLogger does.
        /// </summary>
        void Initialize(Type type);
        void Warn(string format, params object[] args);
        void Log(string format, params object[] args);
        void Log(Exception exception, string format, params object[] args);
        ISubmissionBase GetEctdSubmission();
    }
}
