/*
 * A comment command that changes only the service name; its privilege result comes from
 * CommentCommand's license-based check.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentExpandAllCommand : CommentCommand
{
    public override string Name { get; } = "CommentExpandAllCommandService";

    public async override Task<bool> HasPrivilege()
    {
        return await base.HasPrivilege();
    }
}
