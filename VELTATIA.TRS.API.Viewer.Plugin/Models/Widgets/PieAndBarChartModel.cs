/*
 * One chart slice or bar: its index, total count, type name label and color.
 */
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class PieAndBarChartModel
    {
        public int Index { get; set; }
        public int Total { get; set; }
        public string TypeName { get; set; }
        public string Color { get; set; }
    }
}
