using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic
{
    /// <summary>
    /// Loads the children of an explorer tree node (EctdTreeNode) on demand through a folder object loader.
    /// The API keeps no expanded state of its own, so expand only matters to a caller that shows the tree.
    /// </summary>
    public class ApplicationControllerService : IApplicationControllerService
    {
        [Dependency]
        public Func<EctdTreeNode, FolderObjectLoader> CreateFolderObjectLoader1Param { get; set; }

        public void LoadFolder(object treeNode, bool forceReload, bool expand)
        {
            var node = treeNode as EctdTreeNode;
            if (node == null || (!forceReload && node.ChildInitialized()))
            {
                return;
            }
            using (var folderLoader = CreateFolderObjectLoader1Param(node))
            {
                // Open reloads the folder from the database and fills the node's children.
                folderLoader.Open();
            }
            node.Initialize(node.Tag as INodeObject, node.FolderObject?.Submission);
        }
    }
}
