/*
 * Base for commands. Initialize stores the parameters and switches the logged-in user to the
 * product named after TrsProducts.VAL, reloading privileges only when the product actually
 * changes. HasPrivilege and IsVisible default to false, subclasses supply Name and Run, and
 * Dispose drops the login service and parameters.
 */
using System;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.Val.Plugin.Business.Commands
{
    public abstract class BaseCommand : ICommand
    {
        #region Dependency Configuration
        [Dependency("ISM")]
        public Func<ICSCLicense> GetGARVANEXLicense
        {
            get;
            set;
        }
        #endregion

        #region ICommand Members
        protected string[] Parameters { get; private set; }

        [Dependency]
        public Lazy<ILoginService> LoginService { get; set; }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        public abstract string Name { get; }

        public virtual void Initialize(string[] parameters)
        {
            Parameters = parameters;
            var productName = Enum.GetName(typeof(TrsProducts), TrsProducts.VAL);
            var product = GetProducts();
            // GetProducts may return some other product, and then it is used only to look up the
            // VAL product by name.
            if (product.Name != productName)
            {
                product = product.GetProductByName(productName);
            }

            IUser user = LoginService.Value.User;
            // Privileges are reloaded only when the user's product id differs, so repeated
            // Initialize calls for the same product skip the refresh.
            if (user.ProductId != product.ID)
            {
                user.ProductId = product.ID;
                user.RefreshPrivileges(user.ProductId);
            }
        }
        public virtual async Task<bool> HasPrivilege()
        {
            return await Task.FromResult<bool>(false);
        }

        public virtual async Task<bool> IsVisible()
        {
            return await Task.FromResult<bool>(false);
        }

        public abstract Task<bool> Run();

        public virtual void Dispose()
        {
            LoginService = null;
            Parameters = null;
        }
        #endregion
    }
}
