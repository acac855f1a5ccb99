using System.Collections;
using VELTATIA.TRS.ISM.Main.Interface;

namespace VELTATIA.TRS.ISM.Main.Base
{
    /// <summary>
    /// The child options of a hierarchy level, in the order they were added.
    /// </summary>
    public class HierarchOptionCollection : CollectionBase
    {
        public IHierarchOption this[int index] => (IHierarchOption)List[index];

        public int Add(IHierarchOption option)
        {
            return List.Add(option);
        }
    }
}
