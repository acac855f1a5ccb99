/*
 * Hands the privilege check to the template logic, asking whether the user holds the
 * TemplateManager admin privilege. TableTemplateCommandService checks the same flag by reading the
 * user's privileges directly. Name returns "MasterPageManagerCommandService", which differs from
 * the class name, so callers matching on Name must use that string.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public class MasterPageTemplateCommandService : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                return "MasterPageManagerCommandService";
            }
        }

        private TemplateLogic _templateLogic;

        [Dependency]
        public Func<TemplateLogic> GetTemplateLogic { get; set; }

        public TemplateLogic TemplateLogic
        {
            get
            {
                // Created on first read and reused. It stays null if no factory was injected.
                if (_templateLogic == null && GetTemplateLogic != null)
                {
                    _templateLogic = GetTemplateLogic.Invoke();
                }
                return _templateLogic;
            }
        }

        public override async Task<bool> HasPrivilege()
        {
            bool hasPrivilege;
            try
            {
                // The call is awaited inside the try, so a fault in the asynchronous check is also
                // caught, logged and turned into false. This includes the null reference thrown
                // when no template logic could be created.
                hasPrivilege = await TemplateLogic.HasAdminPrivileges(new[] { AdminPrivileges.TemplateManager });
            }
            catch (Exception ex)
            {
                Log.Error("TableTemplateCommandService throws exception", ex);
                hasPrivilege = false;
            }
            return hasPrivilege;
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }

        public override void Dispose()
        {
            GetGARVANEXLicense = null;

            base.Dispose();
        }
    }
}
