/*
 * A command whose Run always succeeds; privilege and visibility are left entirely to the base
 * command.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CloseCurrentTabCommand : BaseCommand
{
    public override string Name { get; } = "CloseCurrentTabCommandService";

    public async override Task<bool> Run()
    {
        return await Task.FromResult(true);
    }
}
