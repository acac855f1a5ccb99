/*
 * Compile-side leaf with no members of its own; it inherits everything from
 * Common.Core.Logic.Leaf.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Compile
{
    public class Leaf : VELTATIA.TRS.Common.Core.Logic.Leaf
    {
    }
}
