/*
 * Marker interface that adds no members to the common regional edit contract.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IEdit : VELTATIA.TRS.Common.Region.Core.Base.Interface.IEdit
    {

    }
}
