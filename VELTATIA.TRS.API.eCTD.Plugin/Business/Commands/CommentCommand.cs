/*
 * Base for the comment commands. HasPrivilege invokes the "eCTDXPress" license factory and then
 * grants access, so access is refused only when resolving that license throws. Run always
 * succeeds.
 */
using GARVANEX.License.Interface;
using log4net;
using System.Reflection;
using Unity;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CommentCommand : BaseCommand
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [Dependency("eCTDXPress")]
    public Func<ILicense> License { get; set; }

    public async override Task<bool> HasPrivilege()
    {
        base.HasPrivilege();
        // A throwing license factory propagates to the caller, since nothing here catches the
        // exception.
        License();
        return await Task.FromResult(true);
    }

    public override string Name { get; } = "CommentCommandService";

    public async override Task<bool> Run()
    {
        return await Task.FromResult(true);
    }
}
