/*
 * A comment command that differs only in its service name; the privilege check awaits
 * CommentCommand's license-based check.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentReplyCommand : CommentCommand
{
    public override string Name { get; } = "CommentReplyCommandService";

    public async override Task<bool> HasPrivilege()
    {
        return await base.HasPrivilege();
    }
}
