/*
 * A tree node for summaries: each node has display text, a parent link, a child list and metadata
 * carried in Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ISummaryNode
    {
        string Text { get; set; }
        Interface.ISummaryNodeList Nodes { get; set; }
        Interface.ISummaryNode Parent { get; set; }
        Common.Core.Interface.IMetaData Tag { get; set; }
    }
}
