/*
 * ELNEREN eCTD template that reuses the common ELNEREN template unchanged.
 */
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class EctdTemplate : VELTATIA.TRS.Common.ELNEREN.Base.Logic.EctdTemplate
    {
        public EctdTemplate()
            : base()
        {
        }
    }
}
