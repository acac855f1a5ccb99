/*
 * Shared static state for the Xpt helpers: a Formats list and a process-wide byte order,
 * little-endian by default, that the byte decoders read. It also converts dates to and from the
 * fixed epoch below.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
    internal static class Common
    {
        // Formats Variablen
        public static List<Format> Formats { get; set; }

        static Endian _endian = Endian.LittleEndian;
        public static Endian Endian
        {
            get { return _endian; }
            set { _endian = value; }
        }

        public static DateTime ConvertSasToNetDateTime(double dateTime, Boolean date)
        {
            DateTime dtResult = new DateTime(1960, 1, 1);
            // With date true the value counts days, otherwise seconds, so 1.5 gives the epoch plus
            // 1 day 12 hours.
            if (date)
                dtResult = dtResult.AddDays(dateTime);
            else
                dtResult = dtResult.AddSeconds(dateTime);
            return dtResult;
        }

        public static double ConvertNetToSasDateTime(DateTime dt, Boolean date)
        {
            TimeSpan ts = dt - new DateTime(1960, 1, 1);
            if (date)
                return ts.Days;
            else
                return ts.TotalSeconds;
        }
    }
}
