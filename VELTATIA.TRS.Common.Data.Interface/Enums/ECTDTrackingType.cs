/*
 * Has the single member Normal, which is 0 and so the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum ECTDTrackingType
    {
        Normal
    }
}
