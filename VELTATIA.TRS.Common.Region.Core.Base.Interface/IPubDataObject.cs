/*
 * Exposes a publication ID and an untyped list of selected node keys.
 */
using System.Collections;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IPubDataObject
    {
        ArrayList AlSelNodesKey { get; }
        long PubID { get; }
    }
}
