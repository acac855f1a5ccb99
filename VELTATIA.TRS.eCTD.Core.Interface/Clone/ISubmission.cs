/*
 * Declares the disposable clone submission agent. It copies itself into a clone application using
 * link-copy information and reports whether it can be cloned. It can also be refreshed from an
 * eCTD application, and it exposes its leaves and leaf lifecycle origins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Interface.Clone
{
    public interface ISubmission : VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase, IDisposable
    {
        IConfigurationSettings ConfigurationSettings { get; }
        /// <summary>
        /// Returns a clone submission for the target application.
        /// </summary>
        ISubmission CopyTo(IApplication application, ICopyLinkInfos copyLinkInfos);
        bool IsEligibleToClone();
        void Refresh(IEctdApplication ectdApplication);
        ArrayList LeafLifecycleOriginList { get; }
        /// <summary>
        /// Write-only: it has a setter and no getter.
        /// </summary>
        string DefaultCopyFolder { set; }
        ILeaf[] Leaves { get; }
    }
}
