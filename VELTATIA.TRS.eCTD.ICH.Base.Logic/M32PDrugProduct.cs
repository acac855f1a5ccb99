/*
 * Subclass of the shared ICH drug product type that adds nothing.
 */
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class M32PDrugProduct : VELTATIA.TRS.Common.ICH.Base.Logic.M32PDrugProduct
    {
    }
}
