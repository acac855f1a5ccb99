/*
 * Exposes an app-setting switch as a command. HasPrivilege is true only when the
 * DisableHigherSequenceLifeCycle setting is exactly "1"; a missing setting or any other value,
 * such as "true", gives false. Run does no work and returns true.
 */
using System.Configuration;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class DisableHigherSequenceLifeCycleCommand : BaseCommand
    {
        public override string Name { get; } = "DisableHigherSequenceLifeCycleConfig";

        public override Task<bool> HasPrivilege()
        {
            var hasPrevilege = false;
            if (ConfigurationManager.AppSettings["DisableHigherSequenceLifeCycle"] == "1")
            {
                hasPrevilege = true;
            }

            return Task.FromResult(hasPrevilege);

        }

        public override Task<bool> Run()
        {
            return Task.FromResult(true);
        }
    }
}
