using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public partial class FolderNode
    {
        /// <summary>
        /// The folder node of an explorer tree node, from the node and its folder; children are not
        /// converted.
        /// </summary>
        public static Task<FolderNode> CreateAsync(Business.EctdTreeNode node)
        {
            var folder = node.FolderObject;
            var model = new FolderNode
            {
                Id = node.ID,
                Key = node.Key,
                FullTitle = node.Text,
                IsLeaf = false,
                IsCurrent = node.IsCurrentSubmission,
                IsLoaded = node.ChildInitialized(),
                HasLeaf = node.Nodes != null && node.Nodes.Any(child => child.IsLeaf)
            };
            if (folder != null)
            {
                model.ParentId = folder.ParentFolder?.ID ?? 0;
                model.NodeGroupKey = folder.NodeGroupKey;
                model.TemplateNodeID = folder.TemplateNodeID;
                model.Title = folder.Title;
                model.Name = folder.Name;
                model.FolderNodeStatus = folder.FolderNodeStatus.ToString();
                model.FolderType = folder.FolderType;
                model.FolderPath = folder.LeafPath;
                model.CanHaveLeaf = folder.CanHaveLeaf;
            }
            return Task.FromResult(model);
        }
    }
}
