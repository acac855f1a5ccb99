/*
 * Grants the view-all-user-annotations command from the result of
 * UserPrivilegeBusiness.CheckVlmLicenseOfUser instead of an admin privilege lookup, and does not
 * read the injected login service.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public class ViewAllUserAnnotationsCommand : BaseCommand, ICommand
    {
        public override string Name { get; } = "ViewAllUserAnnotationsCommandService";

        public override async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(DIContainerAccess.Instance.ResolveFunc<UserPrivilegeBusiness, bool>(e =>
                e.CheckVlmLicenseOfUser()));
        }
    }
}
