/*
 * Region-level schema collection that adds nothing beyond the eCTD core Schemas base.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class Schemas : VELTATIA.TRS.eCTD.Core.Base.Schemas
    {
        public Schemas()
        {
        }
    }
}
