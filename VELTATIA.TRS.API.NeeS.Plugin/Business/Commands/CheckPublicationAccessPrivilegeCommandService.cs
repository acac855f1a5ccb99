/*
 * Decides whether the current user has access privileges on one publication, combining several
 * requested privileges with AND or OR. Callers set PublicationId, Privileges and IsAndOperator
 * before calling HasPrivilege. An ID of zero gives false, and a publication template gives true
 * without any privilege check. Otherwise the explorer logic refreshes its privilege tables and
 * each requested privilege is tested in array order. Exceptions are logged and give false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public class CheckPublicationAccessPrivilegeCommandService : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IPublicationExplorerLogic _publicationExplorer;

        public override string Name
        {
            get
            {
                return "CheckPublicationAccessPrivilegeCommandService";
            }
        }

        [Dependency]
        public Func<IPublicationExplorerLogic> GetPublicationExplorerService { get; set; }

        protected IPublicationExplorerLogic PublicationExplorerService
        {
            get
            {
                // The explorer logic is created on first read and reused afterwards. With no
                // factory injected, this returns null.
                if (_publicationExplorer == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorer = GetPublicationExplorerService.Invoke();
                }
                return _publicationExplorer;
            }
        }

        /// <summary>
        /// Read only when the loop is reached. An empty array then gives false, because the loop
        /// never runs.
        /// </summary>
        public AccessPrivileges[] Privileges { get; set; }

        /// <summary>
        /// True requires every privilege to be granted; false requires any one of them.
        /// </summary>
        public bool IsAndOperator { get; set; }

        public long PublicationId { get; set; }

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }

        public override Task<bool> HasPrivilege()
        {
            bool hasPrivilege = false;
            try
            {
                if (PublicationId == 0)
                {
                    hasPrivilege = false;
                }
                else if (GetPublicationService.Invoke().IsPublicationTemplate(PublicationId))
                {
                    hasPrivilege = true;
                }
                else
                {
                    // The tables are refreshed before the loop so that every lookup in it sees the
                    // same, current privilege data.
                    PublicationExplorerService.RefreshPrivilegesHashtables();
                    foreach (var item in Privileges)
                    {
                        // Each pass overwrites the result, so the final value belongs to the
                        // privilege that stopped the loop or to the last one. For example, with
                        // AND and [A, B], where A is granted and B is not, A gives true and the
                        // loop continues, then B gives false and breaks, so the result is false.
                        // With OR the same input stops at A with true.
                        hasPrivilege = PublicationExplorerService.HasAccessPrivilege(PublicationId, item);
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
