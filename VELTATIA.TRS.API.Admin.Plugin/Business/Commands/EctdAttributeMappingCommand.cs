/*
 * Answers whether the signed-in user may use eCTD attribute mapping. It takes the combined
 * privileges the user holds on the product named "ISM" and reads the EctdAttributeMapping flag,
 * and any null result or exception gives false.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class EctdAttributeMappingCommand : BaseCommand
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name is "EctdAttributeMappingCommandService" while the class is
        /// EctdAttributeMappingCommand, so callers matching by Name need the longer text.
        /// </summary>
        public override string Name { get => "EctdAttributeMappingCommandService"; }
        public EctdAttributeMappingCommand()
        {
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var user = this.LoginService.Value.User;
                // This lookup result is used without a null check, so a missing "ISM" product
                // throws on the next line and ends in the catch as false.
                var ism = this.GetProducts().GetProductByName("ISM");
                var privilege = user.GetCombinedPrivileges("DEFAULT", "", ism.ID) as Privileges;
                if (privilege == null)
                {
                    // The as cast on the line above gives null for a null or non-Privileges
                    // result, which is denied here.
                    return await Task.FromResult(false);
                }
                // Only this path can return true, and it does so only when the flag is set.
                return privilege.GetPrivilege(AdminPrivileges.EctdAttributeMapping);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for for eCTD attribute mapping.", ex);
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
