/*
 * Decides whether the queue table command applies to one publication. The user must be logged in,
 * and the publication must load, grant AccessModifyTable, not be a template, have child nodes
 * under its root, and have a table node somewhere on the NextNode chain from the root. Initialize
 * reads the publication ID from the first parameter after the base has moved the user to the Pub
 * product. Each failed condition returns false at once, and exceptions are logged and also give
 * false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public class QueueTableCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private PublicationLogic _publicationLogic;

        public override string Name
        {
            get
            {
                return "QueueTableCommandService";
            }
        }

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }


        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        public PublicationLogic GetPublicationLogicService
        {
            get
            {
                // Created on first read and reused. It stays null if no factory was injected.
                if (_publicationLogic == null && PublicationLogic != null)
                {
                    _publicationLogic = PublicationLogic.Invoke();
                }
                return _publicationLogic;
            }
        }

        /// <summary>
        /// Zero when Initialize received no parameters.
        /// </summary>
        protected long PublicationId { get; set; }

        protected string SecurityKey { get; set; }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // A first parameter such as "42" gives 42. Text that is not numeric makes
            // Convert.ToInt64 throw, and that exception leaves Initialize uncaught.
            PublicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
        }

        public override async Task<bool> HasPrivilege()
        {
            bool hasPrivilege = false;
            try
            {
                var user = LoginService.Value.User;
                if (user == null)
                {
                    return await Task.FromResult(false);
                }
                // The publication is loaded asynchronously. A null result means there is nothing
                // to check, so the command is refused.
                IPublication publication = await GetPublicationLogicService.GetPublication(SecurityKey, PublicationId, true);
                if (publication == null)
                {
                    return await Task.FromResult(false);
                }
                IPrivileges pubPrivileges = publication.Privileges;
                if (pubPrivileges == null)
                {
                    return await Task.FromResult(false);
                }
                if (!pubPrivileges.GetPrivilege(AccessPrivileges.AccessModifyTable))
                {
                    return await Task.FromResult(false);
                }
                if (publication.IsTemplate)
                {
                    return await Task.FromResult(false);
                }
                // A root without children is refused before the walk.
                if (publication.RootNode.ChildNodes.Count == 0)
                {
                    return await Task.FromResult(false);
                }
                // The walk follows NextNode from the root until it reaches null, and the first
                // ITableNode returns true. For example, a chain root → section → table stops at
                // the table with true, while a chain with no table runs out and falls through to
                // false.
                IPubNode pubNode = publication.RootNode;
                while (pubNode != null)
                {
                    if (pubNode is ITableNode)
                    {
                        return await Task.FromResult(true);
                    }
                    pubNode = pubNode.NextNode;
                }
                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error("HasPrivilege throws exception", ex);
            }
            // Reached only after a caught exception, so the result is always false here.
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
