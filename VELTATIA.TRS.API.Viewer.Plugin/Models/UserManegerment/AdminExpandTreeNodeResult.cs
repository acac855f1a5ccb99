/*
 * Result of expanding one admin tree node: the child nodes plus the page to request next.
 */
using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class AdminExpandTreeNodeResult
    {
        public List<RadTreeNode> TreeNodes { get; set; }

        public int NextPage { get; set; }
    }
}
