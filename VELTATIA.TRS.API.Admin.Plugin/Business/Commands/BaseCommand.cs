using System;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    /// <summary>
    /// Base for the administration menu commands, whose privileges belong to the ISM product. By
    /// default a command has no privilege, is not visible and Run does nothing.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        private const string AdminProductName = "ISM";

        [Dependency]
        public Lazy<ILoginService> LoginService { get; set; }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        protected string[] Parameters { get; private set; }

        public abstract string Name { get; }

        /// <summary>
        /// Moves the current user onto the ISM product and reloads privileges only when the
        /// product differs, so later checks read the administration privileges.
        /// </summary>
        public virtual void Initialize(params string[] parameters)
        {
            Parameters = parameters;
            var product = GetProducts();
            if (product.Name != AdminProductName)
            {
                product = product.GetProductByName(AdminProductName);
            }

            IUser user = LoginService.Value.User;
            if (product != null && user.ProductId != product.ID)
            {
                user.ProductId = product.ID;
                user.RefreshPrivileges(user.ProductId);
            }
        }

        public virtual async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(false);
        }

        public virtual async Task<bool> IsVisible()
        {
            return await Task.FromResult(false);
        }

        public abstract Task<bool> Run();

        /// <summary>
        /// Clears only the references this class holds; it does not dispose them.
        /// </summary>
        public virtual void Dispose()
        {
            LoginService = null;
            Parameters = null;
        }
    }
}
