/*
 * ELNEREN leaf object reusing the common implementation; one constructor passes the leaf type
 * through to the base.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class LeafObject : VELTATIA.TRS.Common.ELNEREN.Base.Logic.LeafObject
    {
        public LeafObject()
            : base()
        {
        }

        public LeafObject(LeafType type)
            : base(type)
        {
        }
    }
}
