/*
 * Types for a monthly submission chart: a privilege row per application and submission, a row per
 * action with its code and date, a per-type total with a color, and a per-month row of counts.
 * SubmissionByMonthWidgetConfig supplies two static tables: one from action codes to type names,
 * and one of short month names.
 */
using VELTATIA.TRS.Common.Core.Interface.Models;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.SubmissionByMonthWidget
{
    public class ApplicationSubmissionByPrivilege
    {
        public long ApplicationKey { get; set; }
        public int Sequence { get; set; }
        public long SubmissionKey { get; set; }
        public bool HasPrivilege { get; set; }
    }

    public class SubmissionByMonthDataModel
    {
        public string Type { get; set; }
        public string Color { get; set; }
        public int Total { get; set; }

    }

    public class SubmissionByMonthModel
    {
        public long ApplicationKey { get; set; }
        public string ApplicationName { get; set; }
        public int Sequence { get; set; }
        /// <summary>
        /// An int, matching the int keys of SubmissionByMonthWidgetConfig.SubmissionTypes.
        /// </summary>
        public int ActionCode { get; set; }
        public long SubmissionKey { get; set; }
        public string Region { get; set; }
        public DateTime ActionDate { get; set; }

    }
    public class SubmissionByMonthType
    {
        public string Month { get; set; }
        public int MonthSeq { get; set; }
        public int Year { get; set; }
        /// <summary>
        /// Plain int array; this type does not say which type each slot holds.
        /// </summary>
        public int[] TypeData { get; set; }
        public int Total { get; set; }
    }

    public class SubmissionByMonthWidgetConfig
    {

        /// <summary>
        /// One static dictionary serves the whole process. A code missing from it, such as 2000,
        /// makes the indexer throw KeyNotFoundException, while TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<int, string> SubmissionTypes = new Dictionary<int, string>()
    {
        { 2001, "Created"},
        { 2002, "Modified"},
        { 2003, "Removed"},
        { 2006, "Imported"},
        { 2005, "Cloned"},
        { 2004, "Compiled"},
        { 2007, "Archived"},
    };
        /// <summary>
        /// Index 0 is "Jan", so a DateTime.Month value of 1 to 12 is read at Month - 1; for
        /// example, month 3 gives MonthText[2], "Mar".
        /// </summary>
        public static string[] MonthText = new[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
    }
}
