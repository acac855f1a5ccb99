/*
 * Grants every caller access without consulting the login service or any privilege. HasPrivilege
 * returns true, and Run does nothing and returns false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using Unity;

namespace VELTATIA.TRS.API.Val.Plugin.Business.Commands
{
    /// <summary>
    /// Always grants the privilege; the catch cannot be reached because nothing in the try can
    /// throw.
    /// </summary>
    public class ValSampleCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // No user is looked up, so this is true even when nobody is logged in.
                return await Task.FromResult<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access val sample.", ex);
                return await Task.FromResult<bool>(false);
            }
        }

        [SuppressMessage("Microsoft.Security",
        "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "GARVANEXLicense", Justification = "Member owned by instance")]
        public override void Dispose()
        {
            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            // Run performs no action and reports false.
            return await Task.FromResult<bool>(false);
        }

        /// <summary>
        /// Name carries a Service suffix that the class name lacks, so matching must use this exact
        /// string.
        /// </summary>
        public override string Name { get; } = "ValSampleCommandService";
    }
}
