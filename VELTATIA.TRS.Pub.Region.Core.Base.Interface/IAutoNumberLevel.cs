/*
 * One level of automatic numbering: its style, start value, increment, format string and whether
 * numbering continues. Because levels implement IComparable, they can be sorted.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IAutoNumberLevel : IComparable
    {
        bool ContinuousNumbering { get; set; }
        /// <summary>
        /// The level table is passed by ref, so an implementation may replace the caller's
        /// Hashtable.
        /// </summary>
        string GetCurrentNodeNumber(int level, ref Hashtable levels);
        string FormatString { get; set; }
        int IncrementBy { get; set; }
        int Level { get; set; }
        AutoNumberType NumberType { get; set; }
        int StartAt { get; set; }
    }
}
