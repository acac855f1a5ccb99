/*
 * Types for a year-over-year chart: a DB row holding a submission key and its creation date, and a
 * response made of month, year and count entries plus category labels.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.YearOverYearDashBoardWidget
{
    public class YearOverYearDashBoardDBModel
    {
        public long SubmissionKey { get; set; }
        public DateTime CreationDate { get; set; }
    }

    public class YearOverYearDashBoardResponse
    {
        public List<YearOverYearDashBoardModel> Data { get; set; }
        public string[] Categories { get; set; }
    }
    public class YearOverYearDashBoardModel
    {
        public int Month { get; set; }
        public int Year { get; set; }
        public int Count { get; set; }
    }
}
