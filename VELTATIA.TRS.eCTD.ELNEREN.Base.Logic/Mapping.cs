/*
 * ELNEREN mapping that reuses the core mapping unchanged.
 */
namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class Mapping : VELTATIA.TRS.eCTD.Core.Base.Mapping
    {
        public Mapping()
            : base()
        {
        }
    }
}
