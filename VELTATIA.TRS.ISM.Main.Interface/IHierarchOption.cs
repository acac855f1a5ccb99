using System.Collections;

namespace VELTATIA.TRS.ISM.Main.Interface
{
    /// <summary>
    /// A level of the ISM hierarchy (a metadata name such as "Country Name") and the options below
    /// it.
    /// </summary>
    public interface IHierarchOption
    {
        string Name { get; }

        ICollection Children { get; }
    }
}
