/*
 * Tree node carrying a tag hashtable that cloning copies, so a clone can add or remove tags
 * independently.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public class TaggedLogicalTreeNode : LogicalTreeNode, Interface.ITaggedLogicalTreeNode
    {
        #region Interface Implementation: ITaggedLogicalTreeNode

        public System.Collections.Hashtable Tags { get; set; }
        /// <summary>
        /// Hides the base Clone rather than overriding it, so the tag copy runs only when called
        /// through this type.
        /// </summary>
        public new object Clone()
        {
            Interface.ITaggedLogicalTreeNode node = base.Clone() as TaggedLogicalTreeNode;
            // Shallow copy with shared tag values; a null Tags stays null.
            node.Tags = Tags == null ? null : Tags.Clone() as System.Collections.Hashtable;
            return node;
        }
        #endregion
    }
}
