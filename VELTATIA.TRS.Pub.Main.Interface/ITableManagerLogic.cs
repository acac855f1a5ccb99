/*
 * Contract for saving and resetting table entries. Each operation takes a table node or a
 * publication node plus the IDs of the selected nodes it applies to.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface ITableManagerLogic
    {
        void SaveTableSpecificedNodes(ITableNode tableNode, long[] selectedNodeIds);

        void SaveGlobalTableNodes(IPubNode node, long[] selectedNodeIds);

        IPubNode GetSelectedTableNode(IPubNode Pubdata, long idTable);

        void ResetTableEntryDataGlobal(ITableNode tableNode, long[] selectedNodeIds);

        void ResetTableEntryData(ITableNode tableNode, long[] selectedNodeIds);

        void ResetTableEntryText(ITableNode tableNode, long[] selectedNodeIds);
    }
}
