/*
 * A comment command that changes only the service name; the privilege decision is the one
 * inherited from CommentCommand.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentRefreshCommand : CommentCommand
{
    public override string Name { get; } = "CommentRefreshCommandService";

    public async override Task<bool> HasPrivilege()
    {
        return await base.HasPrivilege();
    }
}
