using System.ComponentModel.Composition;
using Unity;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Validation.Region.Core.Interface;

namespace VELTATIA.TRS.Validation.Region.UnitedStates.V2_0_1.Logic
{
    /// <summary>
    /// The US 2.0.1 regional validation package, found through MEF by RegisterAllRegionDTD; its
    /// region DTD, profile and resources come from its own child container.
    /// </summary>
    [Export(typeof(IValClientMefPackage))]
    [ExportMetadata("Region", "us")]
    [ExportMetadata("Version", BaseRegionDtd.RegionDTDVersion)]
    public class ValidationMefPackage : VELTATIA.TRS.Validation.Region.Core.Base.ValidationMefPackage
    {
        public override void FluentUnityRegistration(IUnityContainer container)
        {
            container.RegisterType<IValClientRegionDtd, ValClientRegionDtd>();
            container.RegisterType<IProfile, ValidationEngine.Profile>();
            // The resources are read from the package's own folder.
            container.RegisterInstance("PluginLocationProperty", DirectoryPath);
            container.RegisterType<VELTATIA.TRS.Common.Core.Interface.IPluginResourceService, PluginResourceService>();
        }

        [Dependency]
        public override IValClientRegionDtd EctdRegionDtd { get; set; }

        [Dependency]
        public override IProfile Profile { get; set; }

        [Dependency]
        public override VELTATIA.TRS.Common.Core.Interface.IPluginResourceService PluginResourceService { get; set; }
    }
}
