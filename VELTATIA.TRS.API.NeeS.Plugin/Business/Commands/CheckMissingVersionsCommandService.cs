/*
 * Grants the command when the current user holds the SystemCheckMissingVersions admin privilege
 * for the Pub product. HasPrivilege resolves the Pub product, refreshes the user's privileges for
 * its ID, reads the combined privileges and tests that one flag. Any exception on the way is
 * logged and gives false. Run does nothing and reports false, and Dispose clears the license
 * factory before the base cleanup.
 */
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Office;
using VELTATIA.TRS.Common.PDF;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Logic;
using log4net;
using System;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public class CheckMissingVersionsCommandService : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                return "CheckMissingVersionsCommandService";
            }
        }

        public override async Task<bool> HasPrivilege()
        {
            bool hasPrivilege = false;
            try
            {
                IUser user = LoginService.Value.User;
                // The factory may return the Pub product itself or another product that is
                // searched by name. The resulting ID chooses which privilege set is refreshed and
                // then combined.
                IProducts productBase = GetProducts.Invoke();
                var prodName = Enum.GetName(typeof(TrsProducts), TrsProducts.Pub);
                if (productBase.Name != prodName)
                {
                    productBase = productBase.GetProductByName(prodName);
                }
                user.RefreshPrivileges(productBase.ID);
                // A combined set that is not a Privileges instance becomes null here and returns
                // false.
                Privileges privileges = user.GetCombinedPrivileges("DEFAULT", "", productBase.ID) as Privileges;
                if (privileges == null)
                {
                    return await Task.FromResult(false);
                }
                return await Task.FromResult(privileges.GetPrivilege(AdminPrivileges.SystemCheckMissingVersions));
            }
            catch (Exception ex)
            {
                Log.Error("CheckProductPermissionCommandService throws exception", ex);
            }
            // Only a caught exception reaches this line, so the result is always false here.
            return await Task.FromResult(hasPrivilege);
        }

        public override void Dispose()
        {
            GetGARVANEXLicense = null;

            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }
    }
}
