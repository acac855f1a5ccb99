/*
 * Pairs a RadTreeNode with a page number in one plain object.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class AdminExpandTreeNode
    {
        public RadTreeNode TreeNode { get; set; }
        public int Page { get; set; }
    }
}
