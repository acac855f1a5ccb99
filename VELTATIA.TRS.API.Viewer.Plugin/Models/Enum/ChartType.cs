/*
 * Chart kinds pie, bar and pivot, numbered 0 to 2 in declaration order.
 */
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Enum
{
    public enum ChartType
    {
        Pie,
        Bar,
        Pivot
    }
}
