using System.Collections;

namespace VELTATIA.TRS.ISM.ICH.Base.Interface
{
    /// <summary>
    /// The ICH custom metadata tables the ISM hierarchy shows.
    /// </summary>
    public interface IIsmHierarchy
    {
        ArrayList SetCustomTableICH();
    }
}
