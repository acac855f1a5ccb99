/*
 * Registers the information edit-lock command under its service name; every override, including
 * HasPrivilege and IsVisible, forwards straight to the base class, so its behaviour is entirely
 * that of the base command.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <inheritdoc />
    public class InformationEditLockCommand : BaseCommand
    {

        /// <inheritdoc />
        public override string Name => "InformationEditLockCommandService";

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <inheritdoc />
        public override Task<bool> HasPrivilege()
        {
            return base.HasPrivilege();
        }

        /// <inheritdoc />
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
        }

        /// <inheritdoc />
        public override Task<bool> IsVisible()
        {
            return base.IsVisible();
        }
    }
}
