/*
 * Declares a slip node in a publication tree. It has a sheet color and is created at one node or
 * across a level, and deleted by level.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ISlipNode : IPubNode, INode, IIdObject, IDisposable, INamedObject, IWCFObject<VELTATIA.TRS.Common.Data.Domain.IpubNode>
    {
        ISlipNode CreateSlipNode(IPubNode selectedNode, String label, string color);
        /// <summary>
        /// The level-wide create returns a bool, while the level-wide delete is void.
        /// </summary>
        bool CreateSlipNodes(IPublication publication, int level, String label, string color);
        void DeleteSlipNodes(IPublication publication, int level);
        SheetColor SlipSheetColor { get; set; }
    }
}
