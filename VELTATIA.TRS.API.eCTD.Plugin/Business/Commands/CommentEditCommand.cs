/*
 * Only the service name is specific to this command; the privilege check awaits the inherited
 * license-based check in CommentCommand.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentEditCommand : CommentCommand
{
    public override string Name { get; } = "CommentEditCommandService";

    public async override Task<bool> HasPrivilege()
    {
        return await base.HasPrivilege();
    }
}
