/*
 * Only the service name is specific to this command; the privilege check defers to CommentCommand,
 * which grants unless the license lookup throws.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentExpandCommand : CommentCommand
{
    public override string Name { get; } = "CommentExpandCommandService";

    public async override Task<bool> HasPrivilege()
    {
        return await base.HasPrivilege();
    }
}
