/*
 * Declares an agent comment that wraps a core comment handle and its leaf, and copies itself onto
 * a leaf object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using IComment = VELTATIA.TRS.eCTD.Core.Interface.Agents.IComment;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    public interface IComment
    {
        /// <summary>
        /// The global:: path is needed because the alias above makes IComment mean this agent
        /// interface.
        /// </summary>
        global::VELTATIA.TRS.Common.Core.Interface.IComment Handle { get; }
        ILeaf Leaf { get; }
        void CopyTo(ILeafObject leaf, global::VELTATIA.TRS.Common.Core.Interface.IComment parent = null);
    }
}
