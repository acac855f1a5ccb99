/*
 * Only the service name differs here; the privilege check awaits the license-based check inherited
 * from CommentCommand.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentCollapseCommand : CommentCommand
{
    public override string Name { get; } = "CommentCollapseCommandService";

    public async override Task<bool> HasPrivilege()
    {
        return await base.HasPrivilege();
    }
}
