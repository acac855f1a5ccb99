/*
 * Declares a tab node in a publication tree. It is created for one node, for chosen levels under a
 * section node, or for one level of a publication, and it is deleted by level.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ITabNode : IPubNode, INode, IIdObject, IDisposable, INamedObject, IWCFObject<VELTATIA.TRS.Common.Data.Domain.IpubNode>
    {
        ITabNode CreateTabNode(IPubNode selectedNode, String label);
        /// <summary>
        /// levels is an untyped ArrayList, and isIncludeAllChilds is a separate flag.
        /// </summary>
        void CreateTabNodes(IOutlineNode selectedSectionNode, ArrayList levels, bool isIncludeAllChilds);
        void CreateTabNodes(IPublication publication, int level, String label);
        void DeleteTabNodes(IPublication publication, int level);
    }
}
