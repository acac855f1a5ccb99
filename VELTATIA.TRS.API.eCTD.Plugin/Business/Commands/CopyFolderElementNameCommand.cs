/*
 * A command with no checks of its own: Run always succeeds, and privilege and visibility are left
 * to the base.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CopyFolderElementNameCommand : BaseCommand {
    public override string Name { get; } = "CopyFolderElementNameService";

    public async override Task<bool> Run() {
        return await Task.FromResult(true);
    }
}
