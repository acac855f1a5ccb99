/*
 * Disposable regional clone contract. It copies links from a source to a destination core
 * submission with logging, creates a clone-side submission for an application, and holds settable
 * configuration settings. The aliases bind ISubmission, IApplication and IConfigurationSettings to
 * the clone namespace.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Clone.IApplication;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IClone : System.IDisposable
    {
        /// <summary>
        /// Parameters name the core submission type in full because the ISubmission alias here
        /// means the clone type.
        /// </summary>
        void CopyLinksTo(Common.Core.Interface.ISubmission sourceSubmission, Common.Core.Interface.ISubmission destSubmission, ITrsLogger logger);
        /// <summary>
        /// Takes a core submission but returns the clone-namespace ISubmission.
        /// </summary>
        ISubmission CreateSubmission(IApplication application, Common.Core.Interface.ISubmission coreSubmission);
        IConfigurationSettings ConfigurationSettings { get; set; }
    }
}
