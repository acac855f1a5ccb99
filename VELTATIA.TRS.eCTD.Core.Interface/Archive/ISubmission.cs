/*
 * Declares the archive submission agent, which adds one factory to the agent submission base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface.Archive
{
    public interface ISubmission : VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase
    {
        /// <summary>
        /// Takes the owning archive application and a common core submission.
        /// </summary>
        ISubmission CreateSubmission(IApplication application, Common.Core.Interface.ISubmission submission);
    }
}
