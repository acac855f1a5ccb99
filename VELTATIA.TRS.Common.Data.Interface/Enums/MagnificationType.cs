/*
 * View magnification modes; None is 0, so an unset value reads as None.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum MagnificationType
    {
        None,
        FitVertical,
        Fit,
        FitRectangle,
        FitBoundingBoxHeight,
        FitBoundingBoxWidth,
        User,
        Automatic
    }
}
