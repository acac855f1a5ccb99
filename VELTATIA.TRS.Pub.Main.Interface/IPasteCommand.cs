/*
 * Contract with one operation that pastes a list of copied nodes onto a target node of a
 * publication.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using System.Linq;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IPasteCommand
    {
        void PastePubDataObject(IList<IPubNode> coppiedNodeSorted, IPubNode targetNode, IPublication publication);
    }
}
