using Unity;
using VELTATIA.TRS.API.Core.Business.Validation;
using VELTATIA.TRS.API.Val.Plugin.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.ValidationEngine;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Job.Logic;

namespace VELTATIA.TRS.API.Val.Plugin
{
    public partial class ValPluginPackage
    {
        /// <summary>
        /// Creates registration object for plugin package
        /// </summary>
        partial void RegisterObjects(IUnityContainer container)
        {
            // The profile services that ProfileLogic creates through its Func properties.
            container.RegisterType<IProfile, Profile>()
                     .RegisterType<ISkippedRule, SkippedRule>()
                     .RegisterType<RegionLogic>()
                     .RegisterType<ValJobManager>()
                     .RegisterType<ProfileLogic>()
                     .RegisterType<JobQueueManagerDlgLogic>()
                     .RegisterType<ValidationProfileOption>();
        }
    }
}
