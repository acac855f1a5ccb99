/*
 * Paper size systems; Metric is 0 and so the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum PaperSizeType
    {
        Metric,
        US,
        Custom
    }
}
