/*
 * An ICH-level node ID type that adds no members of its own, so it has exactly the IDs of its base
 * class.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class TemplateNodeId:VELTATIA.TRS.Common.ICH.Base.Logic.TemplateNodeId
    {
    }
}
