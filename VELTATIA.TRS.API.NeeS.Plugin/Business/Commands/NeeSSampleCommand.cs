/*
 * Makes the NeeS sample command available to every user. HasPrivilege returns true without
 * checking the user or any product, Run does nothing and reports false, and Dispose only runs the
 * base cleanup.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    /// <summary>
	/// Command service for NeeS Sample Privilege HasPrivilege
	/// </summary>
	public class NeeSSampleCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get; } = "NeeSSampleCommandService";

        /// <summary>
        /// Check user privilege to access nees sample.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
	        return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access nees sample.", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Forwards to the base, which clears the login service and the parameters.
        /// </summary>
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
