/*
 * Tree node for the user-management privilege tree, carrying dossier, user and privilege data
 * alongside display state. Each node keeps its Children list and can also point up through
 * ParentNode. Per-node flags sit in a RadTreeNodeAttribute object. FormatParentNode builds a
 * shallow copy of a node without its links.
 */
using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment;

public class RadTreeNode
{
    public string DossierName { get; set; }

    public string DossierTypeName { get; set; }

    public string DossierPrivilege { get; set; }

    public bool CombinedPrivileges { get; set; }

    public long UserKey { get; set; }

    public long Id { get; set; }

    public string Value { get; set; }

    public string NodeTitle { get; set; }

    public RadTreeNodeAttribute Attributes { get; set; }

    public TreeNodeExpandMode ExpandMode { get; set; }

    public List<RadTreeNode> Children { get; set; }

    public bool IsExpanded { get; set; }

    /// <summary>
    /// Combined with Children, this makes the tree two-way: a child's ParentNode can point to a
    /// node that lists it, which forms a cycle.
    /// </summary>
    public RadTreeNode ParentNode { get; set; }

    public bool Visible { get; set; }

    public bool IsNonECTD { get; set; }

    public string Type { get; set; }

    /// <summary>
    /// Every new node starts with an empty Children list, a new Attributes object, Visible true and
    /// IsNonECTD false. Other code can therefore add children and set attributes without null
    /// checks.
    /// </summary>
    public RadTreeNode()
    {
        this.Children = new List<RadTreeNode>();
        this.Attributes = new RadTreeNodeAttribute();
        this.Visible = true;
        this.IsNonECTD = false;
    }

    /// <summary>
    /// Reads only from the argument, not from this instance, and throws NullReferenceException if
    /// node is null. The copy gets a new, empty Children list from the constructor and a null
    /// ParentNode, and Type is not copied. Attributes is the same object as the source's, so
    /// changing it through one node also changes it for the other.
    /// </summary>
    public RadTreeNode FormatParentNode(RadTreeNode node)
    {
        var parentNode = new RadTreeNode
        {
            DossierName = node.DossierName,
            DossierTypeName = node.DossierTypeName,
            DossierPrivilege = node.DossierPrivilege,
            CombinedPrivileges = node.CombinedPrivileges,
            UserKey = node.UserKey,
            Id = node.Id,
            Value = node.Value,
            NodeTitle = node.NodeTitle,
            Attributes = node.Attributes,
            ExpandMode = node.ExpandMode,
            IsExpanded = node.IsExpanded,
            Visible = node.Visible,
            IsNonECTD = node.IsNonECTD
        };

        return parentNode;
    }
}

public class RadTreeNodeAttribute
{
    public bool ModuleLevel { get; set; }

    public string AclEntryKey { get; set; }

    public string AclEntryKeyModule { get; set; }

    public string CombinedModulePrivilege { get; set; }

    /// <summary>
    /// Five independent per-module flags; nothing here ties them to CombinedModulePrivilege.
    /// </summary>
    public bool M1 { get; set; }

    public bool M2 { get; set; }

    public bool M3 { get; set; }

    public bool M4 { get; set; }

    public bool M5 { get; set; }

    public string ObjectKey { get; set; }

    public string ObjectType { get; set; }

    public string DossierType { get; set; }

    public string RepositoryKey { get; set; }

    /// <summary>
    /// Numeric privilege value, whereas ObjectKey and RepositoryKey here are strings.
    /// </summary>
    public long Privilege { get; set; }
    public bool IsSpecial { get; set; }

    public string RepositoryType { get; set; }
}
