/*
 * Declares an empty public class with no members.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Clone;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Clones
{
    public class Elneren
    {
    }
}
