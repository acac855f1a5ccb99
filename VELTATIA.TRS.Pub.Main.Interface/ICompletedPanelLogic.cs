/*
 * Contract that exposes a volume, a custom object and a publication, a replaceable factory for
 * outline nodes, and three operations: cleaning up a clone, creating publication nodes from a
 * template key, and assigning privileges.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface ICompletedPanelLogic
    {
        IVolume Volume { get; }

        ICustomObject CustomObject { get; }

        IPublication Publication { get; }

        Func<IOutlineNode> GetOutlineNodeService { get; set; }

        void CleanUpClone();

        void CreatePubNodes(long templateID);

        void AssignPrivilege();
    }
}
