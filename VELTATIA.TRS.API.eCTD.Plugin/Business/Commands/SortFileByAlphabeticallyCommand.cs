/*
 * Enables an alphabetical-sort command for one folder. HasPrivilege expects exactly three
 * parameters, the application id, submission id and folder key, loads the application and
 * delegates the decision to SortFileByAlphabetically.IsEnabledForFolder. Any other parameter count
 * yields false, and Run reports false without acting.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class SortFileByAlphabeticallyCommand : BaseCommand
    {

        [global::Unity.Dependency] public Func<Application> GetApplication { get; set; }
        [global::Unity.Dependency] public Func<SortFileByAlphabetically> GetSortFileByAlphabetically { get; set; }

        public override async Task<bool> HasPrivilege()
        {
            if (Parameters.Length == 3)
            {
                // A non-numeric value makes Convert.ToInt64 throw here, and nothing in this method
                // catches it.
                var applicationid = Convert.ToInt64(Parameters[0]);
                var subId = Convert.ToInt64(Parameters[1]);
                var folderKey = Convert.ToInt64(Parameters[2]);
                var ectdApp = await GetApplication().GetApplication(applicationid, true);

                return await Task.FromResult(GetSortFileByAlphabetically().IsEnabledForFolder(ectdApp, subId, folderKey));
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
            GetApplication = null;
            GetSortFileByAlphabetically = null;
        }

        public override string Name { get; } = "SortFileByAlphabeticallyCommandService";
    }
}
