/*
 * Serializable, read-only holder for a publication ID and the selected node keys; the list is kept
 * by reference, so later changes to it stay visible.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    [Serializable()]
    public class PubDataObject : IPubDataObject
    {
        public ArrayList AlSelNodesKey { get; }
        public long PubID { get; }

        public PubDataObject(ArrayList alSelNodesKey, long pubID)
        {
            PubID = pubID;
            AlSelNodesKey = alSelNodesKey;
        }
    }
}
