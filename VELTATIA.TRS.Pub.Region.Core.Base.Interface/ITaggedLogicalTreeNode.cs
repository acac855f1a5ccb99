/*
 * A logical tree node that carries a Hashtable of tags besides its single Tag; Clone is redeclared
 * here.
 */
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Summary description for ITaggedLogicalTreeNode.
    /// </summary>
    public interface ITaggedLogicalTreeNode : ILogicalTreeNode, ICloneable
    {
        Hashtable Tags
        {
            get;
            set;
        }

        object Clone();
    }
}
