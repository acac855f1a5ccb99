/*
 * Empty class with only a parameterless constructor and no state.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Model;

namespace VELTATIA.TRS.eCTD.Core.Base.Model
{
    public class Leaf
    {
        public Leaf()
        {
        }
    }
}
