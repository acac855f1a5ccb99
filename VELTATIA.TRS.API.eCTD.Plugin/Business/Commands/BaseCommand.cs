/*
 * Provides the shared base for plugin commands: dependencies are injected as lazy or factory
 * properties, and Initialize stores the command parameters, aligns the logged-in user with the
 * eCTD product and collects the folder node locks of the submission named by the second parameter.
 * Derived commands call Initialize before HasPrivilege or Run, which here default to false and
 * true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public abstract class BaseCommand : ICommand, IDisposable
{
    [Dependency]
    public Lazy<ILoginService> LoginService { get; set; }

    [Dependency]
    public Func<IProducts> GetProducts { get; set; }

    [Dependency]
    public Lazy<ILockSection> LockSection { get; set; }

    [Dependency]
    public Lazy<IDBFolderNodeRepository> GetDBFolderNodeRepository { get; set; }

    [Dependency]
    public Func<IServiceHelper> ServiceHelper { get; set; }

    /// <summary>
    /// Initialize appends to this list and nothing here clears it, so a second Initialize call on
    /// the same instance adds the locks again.
    /// </summary>
    protected List<FolderNodeLock> FolderNodeLocks { get; set; } = new List<FolderNodeLock>();
    protected string[] Parameters { get; private set; }

    public abstract string Name { get; }

    [Dependency("eCTDXPress")]
    public Func<ILicenseService> LicenseService { get; set; }

    public virtual Task<bool> Run() => Task.FromResult(true);

    public virtual void Initialize(params string[] parameters)
    {
        Parameters = parameters;
        // The product is found by the enum member's name: the factory's product is kept when its
        // name already matches, and otherwise it is looked up by that name.
        var trsProduct = Enum.GetName(TrsProducts.ectd);
        var products = GetProducts();
        if (products.Name != trsProduct)
            products = products.GetProductByName(trsProduct);

        var currentUser = LoginService.Value.User;
        // Privileges are refreshed only when the product changes, so a user already on this
        // product keeps its current privileges.
        if (currentUser is not null && currentUser.ProductId != products.ID)
        {
            currentUser.ProductId = products.ID;
            currentUser.RefreshPrivileges(currentUser.ProductId);
        }

        // Locks need at least two parameters. For example, ["12", "345"] loads the locks of
        // submission 345, while a non-numeric second value loads none.
        if (parameters is not { Length: > 1 })
            return;

        if (!long.TryParse(parameters[1], out var submissionId))
            return;

        var folderNodeLockResult = LockSection.Value.GetLockSection(submissionId);
        if (folderNodeLockResult is not null)
            FolderNodeLocks.AddRange(folderNodeLockResult);
    }



    /// <summary>
    /// Commands are denied and hidden unless a derived command overrides these methods.
    /// </summary>
    public virtual async Task<bool> HasPrivilege() => await Task.FromResult(false);

    public virtual async Task<bool> IsVisible() => await Task.FromResult(false);


    public virtual bool ValidateUnlock(ISubmission submission)
    {

        var loginService = ServiceHelper().LoginService;
        return (loginService.User.IsAdmin() || loginService.User.IsSystem) && submission.Status == 107L;
    }

    /// <summary>
    /// The user may compile the submission when its privileges grant the compile privilege of at least one module.
    /// </summary>
    protected virtual bool HasCompilePrivilege(ISubmission submission)
    {
        var privileges = submission?.Privileges;
        if (privileges == null)
            return false;
        return privileges.GetPrivilege(AccessPrivileges.S4_3_COMPILE) ||
               privileges.GetPrivilege(AccessPrivileges.S4_3_COMPILE_M2) ||
               privileges.GetPrivilege(AccessPrivileges.S4_3_COMPILE_M3) ||
               privileges.GetPrivilege(AccessPrivileges.S4_3_COMPILE_M4) ||
               privileges.GetPrivilege(AccessPrivileges.S4_3_COMPILE_M5);
    }

    public virtual void Dispose()
    {
        LoginService = null;
        Parameters = null;
    }
}
