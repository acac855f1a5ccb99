/*
 * ICH eCTD template that only calls the common ICH template's constructor.
 */
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class EctdTemplate : VELTATIA.TRS.Common.ICH.Base.Logic.EctdTemplate
    {
        public EctdTemplate() : base()
        {
        }
    }
}
