/*
 * Declares the disposable clone application agent. It holds configuration settings, its
 * submissions and a permission, can be refreshed from an eCTD application, and returns clone
 * submissions by sequence number or by ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;
using IPermission = VELTATIA.TRS.eCTD.Core.Interface.IPermission;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;

namespace VELTATIA.TRS.eCTD.Core.Interface.Clone
{
    public interface IApplication : VELTATIA.TRS.eCTD.Core.Interface.Agents.IApplicationBase, IDisposable
    {
        /// <summary>
        /// Through the alias above, this is the clone namespace's settings type.
        /// </summary>
        IConfigurationSettings ConfigurationSettings { get; }
        /// <summary>
        /// Submissions are typed as the agent base, but GetSubmission and OpenSubmission return
        /// clone submissions.
        /// </summary>
        VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase[] Submissions { get; }
        IPermission Permission { get; }
        void Refresh(IEctdApplication ectdApplication);
        /// <summary>
        /// The sequence number type comes from the common data interface.
        /// </summary>
        ISubmission GetSubmission(VELTATIA.TRS.Common.Data.Interface.ISequenceNumber sequence);
        ISubmission OpenSubmission(long submissionId);
    }
}
