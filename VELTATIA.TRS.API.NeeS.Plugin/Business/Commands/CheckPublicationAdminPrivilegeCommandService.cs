/*
 * Decides whether the current user holds admin privileges for the Pub product, combining the
 * requested privileges with AND or OR. Callers set Privileges and IsAndOperator before
 * HasPrivilege. Each privilege is checked in array order against the Pub product ID through the
 * explorer logic, which is created once on first use. Exceptions, for example when the product or
 * the explorer cannot be obtained, are logged and give false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public class CheckPublicationAdminPrivilegeCommandService : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IPublicationExplorerLogic _publicationExplorer;

        public override string Name
        {
            get
            {
                return "CheckPublicationAdminPrivilegeCommandService";
            }
        }

        [Dependency]
        public Func<IPublicationExplorerLogic> GetPublicationExplorerService { get; set; }

        protected IPublicationExplorerLogic PublicationExplorerService
        {
            get
            {
                // Created once and reused. If no factory was injected, this returns null.
                if (_publicationExplorer == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorer = GetPublicationExplorerService.Invoke();
                }
                return _publicationExplorer;
            }
        }

        /// <summary>
        /// An empty array gives false, because the loop body never runs.
        /// </summary>
        public AdminPrivileges[] Privileges { get; set; }

        /// <summary>
        /// True requires all privileges; false accepts the first granted one.
        /// </summary>
        public bool IsAndOperator { get; set; }

        public override Task<bool> HasPrivilege()
        {
            bool hasPrivilege = false;
            try
            {
                foreach (var item in Privileges)
                {
                    // PubProduct resolves and caches the Pub product on its first use. The result
                    // is overwritten on each pass. With AND, [A, B] where only A is granted ends
                    // false at B. With OR, the same input ends true at A.
                    hasPrivilege = PublicationExplorerService.HasAdminPrivilege(PubProduct.ID, item);
                    if (IsAndOperator)
                    {
                        if (!hasPrivilege)
                        {
                            break;
                        }
                        else continue;
                    }
                    else
                    {
                        if (hasPrivilege)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckProductPermissionCommandService throws exception", ex);
            }
            return Task.FromResult(hasPrivilege);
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
