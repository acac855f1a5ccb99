using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Enabled only with exactly three parameters (application, submission and folder keys) and
    /// when the delete-all logic allows the folder, given the current folder locks.
    /// </summary>
    public class PlaceholderFolderDeleteCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name { get; } = "PlaceholderFolderDeleteCommandService";

        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        [Dependency]
        public Lazy<PlaceholderDeleteAllLogic> GetPlaceholderDeleteAll { get; set; }
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // Any other parameter count disables the command without a lookup.
                if (Parameters.Length == 3)
                {
                    var applicationKey = Convert.ToInt64(Parameters[0]);
                    var subKey = Convert.ToInt64(Parameters[1]);
                    var folderKey = Convert.ToInt64(Parameters[2]);

                    var ectdApplication = await GetApplication.Value.GetApplication(applicationKey);

                    return await Task.FromResult(GetPlaceholderDeleteAll.Value.IsEnabledDeleteFolderPlaceHoldersCommand(ectdApplication, subKey, folderKey, FolderNodeLocks));
                }

                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                // Parse errors and lookup failures are logged and treated as disabled.
                Log.Error("Failed to check privilege of current user per Placeholder Folder Delete.", ex);
                return await Task.FromResult(false);
            }
        }

        public override Task<bool> Run()
        {
            // Run does no work. Deletion goes through RunDeleteFolderPlaceholdersCommand.
            return Task.FromResult(false);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Delegates to the delete-all logic and passes both message strings through unchanged.
        /// </summary>
        public async Task<PlaceholderDeleteAllResult> RunDeleteFolderPlaceholdersCommand(long applicationKey, long submissionId, long folderId,
            string infoMessage, string errorMessage)
        {
            return await GetPlaceholderDeleteAll.Value.DeleteFolderPlaceholdersCommand(applicationKey, submissionId, folderId, infoMessage, errorMessage);
        }
    }
}
