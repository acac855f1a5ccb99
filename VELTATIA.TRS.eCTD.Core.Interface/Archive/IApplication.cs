/*
 * Declares the archive application agent, which adds a factory method and a permission to the
 * agent application base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Archive
{
    public interface IApplication : VELTATIA.TRS.eCTD.Core.Interface.Agents.IApplicationBase
    {
        /// <summary>
        /// Takes an eCTD application, a name and configuration settings.
        /// </summary>
        IApplication CreateApplication(IEctdApplication ectdApplication, string applicationName, IConfigurationSettings configurationSettings);
        IPermission Permission { get; }
    }
}
