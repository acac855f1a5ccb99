/*
 * Grants the publication template manager right by reading the current user's combined DEFAULT
 * privileges on the Pub product. The Pub product is taken from the injected products or looked up
 * by name, the user's privileges for it are refreshed, and then the PubTemplateManager flag is
 * read. Any exception is logged and the answer stays false. Run always returns false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.PDF;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.Logic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    /// <summary>
    /// Grants the publication template manager from the user's combined DEFAULT privileges on the
    /// Pub product.
    /// </summary>
    public class PubTemplateManagerCommandService : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                return "PubTemplateManagerCommandService";
            }
        }

        public override Task<bool> HasPrivilege()
        {
            bool hasPrivilege = false;
            try
            {
                IUser user = LoginService.Value.User;
                IProducts productBase = GetProducts.Invoke();
                // Enum.GetName gives the member name, so the product is matched by the text "Pub".
                var prodName = Enum.GetName(typeof(TrsProducts), TrsProducts.Pub);
                // This uses the injected product when it is already Pub, and otherwise finds Pub
                // by name.
                if (productBase.Name != prodName)
                {
                    productBase = productBase.GetProductByName(prodName);
                }
                // Reloads privileges so that a change made since sign-in is seen.
                user.RefreshPrivileges(productBase.ID);
                // The cast gives null when the combined privileges are of another type. The flag
                // read then throws, the error is logged and false is returned.
                Privileges privileges = user.GetCombinedPrivileges("DEFAULT", "", productBase.ID) as Privileges;
                if (privileges == null)
                {
                    hasPrivilege = false;
                }
                hasPrivilege = privileges.GetPrivilege(AdminPrivileges.PubTemplateManager);
            }
            catch (Exception ex)
            {
                Log.Error("PubTemplateManagerCommandService throws exception", ex);
            }
            return Task.FromResult(hasPrivilege);
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }

        public override void Dispose()
        {
            // Clears this factory reference before the base class disposes.
            GetGARVANEXLicense = null;

            base.Dispose();
        }
    }
}
