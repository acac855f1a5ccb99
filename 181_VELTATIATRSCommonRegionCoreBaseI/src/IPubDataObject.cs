using System.Collections;
using System;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IPubDataObject
    {
        ArrayList AlSelNodesKey { get; }
        long PubID { get; }
    }
}
