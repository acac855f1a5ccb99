/*
 * Wraps an eCTD application for archive work. Unity builds instances through the parameterless
 * constructor, and callers can use the three-argument constructor directly. CreateApplication
 * passes the work of making further instances to an injected factory delegate. Each read of
 * Permission builds a new permission from the handle and the configured user.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface;
using System;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base.Archive
{
    using VELTATIA.TRS.eCTD.Core.Interface.Archive;

    public class Application: ApplicationBase, IApplication
    {
        /// <summary>
        /// Unity fills this delegate. CreateApplication is its only caller here.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication, string, IConfigurationSettings, IApplication> CreateApplication3Params { get; set; }
        
        [InjectionConstructor]
        public Application()
            : base()
        { }

        public Application(IEctdApplication ectdApplication, string applicationName, IConfigurationSettings configurationSettings) : base(ectdApplication, applicationName, configurationSettings)
        { _application = ectdApplication; }

        /// <summary>
        /// Returns null without calling the factory when the settings or the eCTD application is
        /// null. A null application name is passed through unchanged.
        /// </summary>
        public virtual IApplication CreateApplication(IEctdApplication ectdApplication, string applicationName, IConfigurationSettings configurationSettings)
        {
            if (configurationSettings == null || ectdApplication == null)
            {
                return null;
            }

            return CreateApplication3Params(ectdApplication, applicationName, configurationSettings);
        }

        public override IPermission Permission
        {
            get { return new Permission(Handle, Settings.User); }
        }
    }
}
