/*
 * Shapes for the automation job time-taken widget. Each row pairs an application and submission
 * with a job status and a duration in seconds. Each series carries a display name, a color, a
 * status and an int array of values. The response bundles these series with per-status totals and
 * color settings.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.AutomationJobTimeTaken
{
    public class AutomationJobData
    {
        public string ApplicationName { get; set; }
        public string Color { get; set; }
        public string Status { get; set; }
        public int[] StatusData { get; set; }
        public string FullApplicationName { get; set; }
        public int Total { get; set; }
    }

    public class AutomationJobStatusTotalViewModel
    {
        public string Status { get; set; }
        public double Total { get; set; }
    }

    public class AutomationJobTimeTakenModel
    {
        public Int64 ApplicationKey { get; set; }
        public string ApplicationName { get; set; }
        public string SequenceNumber { get; set; }
        public string Region { get; set; }
        public Int64 SubmissionKey { get; set; }
        public int JobStatus { get; set; }
        public double TotalSecond { get; set; }
    }

    public class AutomationJobTimeTakenWidgetResponse
    {
        public List<AutomationJobStatusTotalViewModel> StatusTotal { get; set; }
        public List<AutomationJobData> Data { get; set; }
        public List<ColorSetting> ColorSetting { get; set; }
    }
}
