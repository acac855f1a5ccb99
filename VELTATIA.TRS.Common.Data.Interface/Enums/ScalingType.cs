/*
 * Page scaling modes; ScaledToPage is 0 and the default, while NONE is 6.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum ScalingType
    {
        ScaledToPage,
        ScaledBy100Percent,
        DontScale,
        ScaleDown,
        ScaleDownToLegalSize,
        NoScaling,
        NONE
    }
}
