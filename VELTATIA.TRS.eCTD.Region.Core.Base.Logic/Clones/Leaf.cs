/*
 * Clone leaf that adds nothing; its constructor only calls the base one.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Clones
{
    public class Leaf : eCTD.Core.Base.Clone.Leaf
    {
        public Leaf() : base()
        {
        }
    }
}
