/*
 * A comment command that changes only the service name; the privilege answer comes from
 * CommentCommand's license-based check.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentDeleteCommand : CommentCommand
{
    public override string Name { get; } = "CommentDeleteCommandService";

    public async override Task<bool> HasPrivilege()
    {
        return await base.HasPrivilege();
    }
}
