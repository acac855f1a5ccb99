/*
 * Grants the download submission command from the user's own combined privileges rather than
 * through the user management service, by reading the ViewDownloadSubmissions admin privilege.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public class DownloadSubmissionCommand : BaseCommand, ICommand
    {
        public override string Name { get; } = "DownloadSubmissionCommandsService";

        public override async Task<bool> HasPrivilege()
        {
            var hasDownloadSubmissionAdminPrivilege = false;
            // The type pattern fails when the call returns null or something other than
            // Privileges, and in that case the result stays false.
            if (LoginService.Value.User.GetCombinedPrivileges("DEFAULT", "") is Privileges accessRight1)
                hasDownloadSubmissionAdminPrivilege =
                    accessRight1.GetPrivilege(AdminPrivileges.ViewDownloadSubmissions);
                return await Task.FromResult(hasDownloadSubmissionAdminPrivilege);

        }

    }
}
