/*
 * Answers whether the signed-in user may use cluster management: it finds the product named "ISM",
 * asks the user for combined privileges on that product's ID and reads the ClusterManagement flag.
 * Every failure on that path, including a thrown exception, gives false.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class ClusterManagementMenuCommand : BaseCommand
    {
        /// <summary>
        /// The logger name comes from the declaring type, found by reflection, so log lines carry
        /// this class's full name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This string differs from the class name, so anything that matches commands by Name must
        /// use this exact text.
        /// </summary>
        public override string Name { get => "ClusterManagementCommandService"; }
        public ClusterManagementMenuCommand()
        {
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var user = this.LoginService.Value.User;
                // A null result here makes ism.ID throw on the next line, and the catch turns that
                // into false.
                var ism = this.GetProducts().GetProductByName("ISM");
                var privilege = user.GetCombinedPrivileges("DEFAULT", "", ism.ID) as Privileges;
                if (privilege == null)
                {
                    // Awaiting an already completed task adds no real asynchrony, so the method
                    // finishes synchronously.
                    return await Task.FromResult(false);
                }
                return privilege.GetPrivilege(AdminPrivileges.ClusterManagement);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access menu cluster management.", ex);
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
