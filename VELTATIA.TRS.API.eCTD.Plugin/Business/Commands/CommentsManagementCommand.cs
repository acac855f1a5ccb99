/*
 * Gates comment management on the CommentsManagementPrivilege in the user's combined default-scope
 * privileges for their product. Run always succeeds.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System.Reflection;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentsManagementCommand : BaseCommand
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    public async override Task<bool> HasPrivilege()
    {
        try
        {
            var privilege = LoginService.Value.User.GetCombinedPrivileges("DEFAULT", "", LoginService.Value.User.ProductId);
            // A null privilege set denies access instead of throwing.
            return privilege is not null
                ? await Task.FromResult(privilege.GetPrivilege(AdminPrivileges.CommentsManagementPrivilege))
                : await Task.FromResult(false);
        }
        catch (Exception ex)
        {
            Log.Error("CommentsManagementCommand throws exception", ex);
            // Errors are logged and rethrown, so a missing login reaches the caller instead of
            // becoming a denial.
            throw;
        }
    }

    public override string Name { get; } = "CommentManagementCommandService";

    public async override Task<bool> Run()
    {
        return await Task.FromResult(true);
    }
}
