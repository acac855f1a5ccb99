/*
 * Base for command services that tell the host whether the current user may use a command and
 * whether it is shown, and that can be run. Dependencies arrive through Unity as factories and a
 * lazy login service. Initialize stores the parameters and moves the logged-in user to the Pub
 * product, refreshing privileges only when the product changes, so it has to run before anything
 * reads the user's ProductId. HasPrivilege and IsVisible return false unless a subclass overrides
 * them.
 */
using Unity;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Threading.Tasks;


namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public abstract class BaseCommand : ICommand
    {
        [Dependency("ISM")]
        public Func<ICSCLicense> GetGARVANEXLicense { get; set; }

        [Dependency]
        public Lazy<ILoginService> LoginService { get; set; }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        IProducts _product;

        public IProducts PubProduct
        {
            get
            {
                // The Pub product is looked up once and cached. A null lookup is not cached, so
                // the next read tries again.
                if (_product == null)
                {
                    var prodName = Enum.GetName(typeof(TrsProducts), TrsProducts.Pub);
                    var products = GetProducts.Invoke();
                    _product = products?.GetProductByName(prodName);
                }
                return _product;
            }
        }

        public abstract string Name { get; }

        protected string[] Parameters { get; private set; }
        public virtual void Initialize(string[] parameters)
        {
            Parameters = parameters;
            var prodName = Enum.GetName(typeof(TrsProducts), TrsProducts.Pub);
            var products = GetProducts.Invoke();
            // The factory may already return the Pub product; any other product is asked for Pub
            // by the name of TrsProducts.Pub.
            if (products.Name != prodName)
            {
                products = products.GetProductByName(prodName);
            }
            var user = LoginService.Value.User;
            // Refreshing only on a change keeps repeated Initialize calls from reloading
            // privileges that already match.
            if (user.ProductId != products.ID)
            {
                user.ProductId = products.ID;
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

        public virtual void Dispose()
        {
            // Subclasses clear their own references first and then call this.
            LoginService = null;
            Parameters = null;
        }
    }
}
