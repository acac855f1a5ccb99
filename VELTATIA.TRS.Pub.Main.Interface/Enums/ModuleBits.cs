using System;

namespace VELTATIA.TRS.Pub.Main.Interface.Enums
{
    /// <summary>
    /// The eCTD module parts a submission holds; 0 for none.
    /// </summary>
    [Flags]
    public enum ModuleBits
    {
        Regional = 1,
        Ich = 2
    }
}
