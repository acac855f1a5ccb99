/*
 * A default date-time string plus a list of date-time format strings.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DatetimeFormatModel
    {
        public string DefaultDateTime { get; set; }
        public List<string> DatetimeFormatData { get; set; }
    }
}
