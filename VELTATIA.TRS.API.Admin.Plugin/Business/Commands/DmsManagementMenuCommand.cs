/*
 * Answers whether the signed-in user may open DMS management: it reads the DMSManagement flag from
 * the user's combined privileges on the product named "ISM". Every failure on that path gives
 * false.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class DmsManagementMenuCommand : BaseCommand
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name is "DmsManagementCommandService" and not the class name, so lookups by Name need
        /// this text.
        /// </summary>
        public override string Name { get => "DmsManagementCommandService"; }
        public DmsManagementMenuCommand()
        {
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // There is no null guard here, so a missing login service or user throws and the
                // catch returns false.
                var user = this.LoginService.Value.User;
                var ism = this.GetProducts().GetProductByName("ISM");
                // A null or non-Privileges result becomes null through the as cast and leads to
                // false on the next line.
                var privilege = user.GetCombinedPrivileges("DEFAULT", "", ism.ID) as Privileges;
                if (privilege == null)
                {
                    return await Task.FromResult(false);
                }
                // The privilege flag alone decides the result whenever a Privileges object was
                // found.
                return privilege.GetPrivilege(AdminPrivileges.DMSManagement);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access menu dms management.", ex);
                return await Task.FromResult(false);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }
    }
}
