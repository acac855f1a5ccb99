using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Threading.Tasks;
using GARVANEX.License.Interface;
using Unity;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{

    /// <summary>
    /// Privilege is always granted. Whether a folder can be opened is decided by IsEnabled from the
    /// selected node.
    /// </summary>
    public class OpenFolderCommand : BaseCommand
    {
        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }
        public override string Name { get; } = "OpenFolderCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public EctdTreeNode SelectedNode { get; set; }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user per creating job of clone wizard.", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// False for no selection, a node whose Tag is not a folder object, or a folder that cannot
        /// hold leaves.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (SelectedNode == null)
                {
                    return false;
                }

                IFolderObject folderObject = SelectedNode.Tag as IFolderObject;

                // the folder could only be opened if it's a folder that can have leaves
                if (folderObject == null || !folderObject.CanHaveLeaf)
                {
                    return false;
                }

                return true;
            }

        }

        public override void Dispose()
        {
            // Clears the license factory before base disposal.
            License = null;
            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            // OpenFolder is resolved when calling
            // VELTATIA.TRS.API.eCTD.Integration.AEC.Commands.ApplicationCommand.OpenFolder().
            return await Task.FromResult(false);
        }
    }
}
