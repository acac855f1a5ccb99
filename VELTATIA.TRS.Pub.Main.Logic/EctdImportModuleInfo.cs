using System;
using VELTATIA.TRS.Pub.Main.Interface.Enums;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// The modules of a submission to import, as the worker tests them against its ModuleBits.
    /// </summary>
    [Flags]
    public enum EctdImportModuleInfo
    {
        Regional = ModuleBits.Regional,
        ICH = ModuleBits.Ich
    }
}
