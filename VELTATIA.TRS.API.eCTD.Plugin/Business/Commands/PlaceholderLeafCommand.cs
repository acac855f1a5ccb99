using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Enabled only with exactly three parameters and when the placeholder-leaf logic allows the
    /// folder, given the current folder locks.
    /// </summary>
    public class PlaceholderLeafCommand : BaseCommand
    {
        public override string Name { get; } = "PlaceholderLeafCommandService";

        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        [Dependency]
        public Lazy<PlaceholderLeafLogic> GetPlaceholderLeaf { get; set; }
        public override async Task<bool> HasPrivilege()
        {
            // There is no catch here, so a non-numeric parameter or a failed lookup propagates to
            // the caller.
            if (Parameters.Length == 3)
            {
                var applicationKey = Convert.ToInt64(Parameters[0]);
                var subKey = Convert.ToInt64(Parameters[1]);
                var folderKey = Convert.ToInt64(Parameters[2]);

                var ectdApplication = await GetApplication.Value.GetApplication(applicationKey);
		        return await Task.FromResult(GetPlaceholderLeaf.Value.IsEnabledForFolder(ectdApplication, subKey, folderKey, FolderNodeLocks));
            }

            return await Task.FromResult(false);
        }

        public override Task<bool> Run()
        {
            return Task.FromResult(false);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
