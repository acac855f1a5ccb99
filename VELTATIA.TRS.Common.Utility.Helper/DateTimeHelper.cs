/*
 * Converts DateTime values between the server's local zone and a user zone given by system
 * time-zone id, and parses loosely formatted timestamp strings. The conversion methods branch on
 * DateTime.Kind: Utc values go through ConvertTimeFromUtc, and other values are converted from the
 * local zone by id. Most of them catch every exception and return the input unchanged.
 * ConvertDateTimeAccordingToServer passes the result of TryParseAny, a chain of general and
 * exact-format parses with a retry that drops fractional seconds, into the local-to-user
 * conversion. Values within a day of DateTime.MinValue or MaxValue count as empty dates.
 */
using System;
using System.Globalization;
using System.Reflection;
using log4net;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    public class DateTimeHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(
                MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Digits-only layouts with the offset written several ways. With the parse styles used, a
        /// value that has no offset counts as UTC.
        /// </summary>
        static string[] CompactFormats = new[] {
           
                    "yyyyMMddHHmmsszzzz",      // "20250414100512+0200"
                    "yyyyMMddHHmmsszzz",       // "20250414100512+02:00"
                    "yyyyMMddHHmmssK",         // "20250414100512Z" or ISO offsets
                    "yyyyMMddHHmmss'Z'",       // "20250414100512Z"
                    "yyyyMMddHHmmss'Z'ffff",   // "20250414100512Z1007"
                    "yyyyMMddTHHmmssK"        // "20250414T100512Z" or "20250414T100512+0200"
                      };

        /// <summary>
        /// Used in parse steps 3 and 4. FFFFFFF accepts zero to seven fraction digits.
        /// </summary>
        static string[] IsoExactFormats = new[]{
                    // With colon-separated offset
                    "yyyy-MM-dd'T'HH:mm:ssK",               // Z or +02:00
                    "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK",       // any precision + offset
                    // Without colon in offset
                    "yyyy-MM-dd'T'HH:mm:sszzzz",            // +0200
                    "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzzz",    // any precision + no-colon offset
                    "yyyy-MM-dd'T'HH:mm:sszzz",             // +02:00
                    "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz"      // any precision + colon offset
                      };

        /// <summary>
        /// Both Unspecified and Local kinds count as server local time. Any failure, such as an
        /// unknown zone id, returns the input unchanged.
        /// </summary>
        public static DateTime ConvertDateTimeFromLocalZone2UserZone(DateTime dateTime, string userTimeZoneId)
        {
            try
            {
                // Dates near the range limits come back as MinValue unconverted, so the shift by
                // an offset cannot leave the DateTime range.
                if (IsNullDate(dateTime))
                {
                    return DateTime.MinValue;
                }
                DateTime resultTime;
                if (dateTime.Kind == DateTimeKind.Utc)
                {
                    TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(userTimeZoneId);
                    resultTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, zone);
                }
                else
                {
                    resultTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, TimeZoneInfo.Local.Id, userTimeZoneId);
                }
                // ConvertTimeFromUtc gives Kind Utc when the user zone is UTC. The value is
                // relabelled Unspecified so that callers read it as user-zone wall time.
                if (resultTime.Kind == DateTimeKind.Utc)
                {
                    resultTime = DateTime.SpecifyKind(resultTime, DateTimeKind.Unspecified);
                }

                return resultTime;
            }
            catch (Exception)
            {
                return dateTime;//no process
            }
        }

        public static string ConvertDateTimeFromLocalZone2UserZoneString(DateTime dateTime, string userTimeZoneId, string timeFormat)
        {
            try
            {
                // An empty date gives a single space. On failure the unconverted value is
                // formatted instead, so the text is then in server time.
                if (IsNullDate(dateTime))
                {
                    return " ";
                }
                if (dateTime.Kind == DateTimeKind.Utc)
                {
                    TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(userTimeZoneId);
                    string resultTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, zone).ToString(timeFormat);
                    return resultTime;
                }
                else
                {
                    string resultTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, TimeZoneInfo.Local.Id, userTimeZoneId).ToString(timeFormat);
                    return resultTime;
                }
                
            }
            catch (Exception)
            {
                return dateTime.ToString(timeFormat);//no process
            }
        }

        /// <summary>
        /// Unlike ConvertDateTimeFromLocalZone2UserZone, this does no empty-date check, returns
        /// Unspecified values unconverted and logs failures.
        /// </summary>
        public static DateTime ConvertDateTimeToUserTimeZone(DateTime dateTime, string userTimeZoneId)
        {
            try
            {
                if (dateTime.Kind == DateTimeKind.Utc)
                {
                    TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(userTimeZoneId);
                    DateTime resultTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, zone);
                    if (resultTime.Kind == DateTimeKind.Utc)
                    {
                        resultTime = DateTime.SpecifyKind(resultTime, DateTimeKind.Unspecified);
                    }

                    return resultTime;
                }
                else if (dateTime.Kind == DateTimeKind.Local)
                {
                    DateTime resultTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, TimeZoneInfo.Local.Id, userTimeZoneId);
                    if (resultTime.Kind == DateTimeKind.Utc)
                    {
                        resultTime = DateTime.SpecifyKind(resultTime, DateTimeKind.Unspecified);
                    }

                    return resultTime;
                }
                
                return dateTime;

            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to convert to user time zone"),ex);
                return dateTime;//no process
            }
        }

        public static DateTime ConvertDateTimeFromUserZoneToLocalZone(DateTime dateTime, string userTimeZoneId)
        {
            try
            {
                // The input is treated as user-zone time. A Utc or Local Kind that does not match
                // the user zone makes the library throw, and the input then comes back unchanged.
                DateTime resultTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, userTimeZoneId, TimeZoneInfo.Local.Id);
                return resultTime;

            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to convert to local time zone"), ex);
                return dateTime;//no process
            }
        }

        /// <summary>
        /// Positive when the user zone is ahead of the server. Example: user at UTC+2 and server at
        /// UTC+0 give 2 hours. Offsets are taken at the current instant, so daylight saving on
        /// either side counts. An unknown id throws, because nothing here catches it.
        /// </summary>
        public static TimeSpan GetDiffTime(string userTimeZoneId)
        {
            TimeZoneInfo userZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(userTimeZoneId);
            TimeZoneInfo localZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id);
            DateTimeOffset currentDate = DateTimeOffset.UtcNow;
            TimeSpan userTimeZoneOffSet = userZoneInfo.GetUtcOffset(currentDate);
            TimeSpan localTimeZoneOffSet = localZoneInfo.GetUtcOffset(currentDate);
            TimeSpan diffTime = userTimeZoneOffSet - localTimeZoneOffSet;
            return diffTime;
        }

        /// <summary>
        /// Get Daylight saving utc offset
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static TimeSpan? GetDaylightSavingUtcOffset(string id)
        {
            TimeZoneInfo tzi;

            try
            {
                tzi = TimeZoneInfo.FindSystemTimeZoneById(id);

                // Gives the offset that applies now, standard or daylight. The result is null for
                // zones without daylight saving or when the lookup fails.
                if (tzi != null && tzi.SupportsDaylightSavingTime)
                {
                    return tzi.GetUtcOffset(DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to find system time zone by id", ex);
            }

            return null;
        }

        private static bool IsNullDate(DateTime date)
        {
            // Example: MaxValue minus 10 hours is within 24 hours of the limit, so it is null.
            // MinValue plus 2 days is not.
            if (date >= DateTime.MaxValue || date <= DateTime.MinValue) return true;
            if (((DateTime.MaxValue - date).TotalHours < 24) || ((date - DateTime.MinValue).TotalHours < 24)) return true;
            return false;
        }
        
        public static DateTime ConvertDateTimeAccordingToServer(string datetime, string timezone)
            {
            // default(DateTime) equals DateTime.MinValue; that value is returned when parsing
            // fails.
            DateTime result = default(DateTime);
            try
                {
                if (!TryParseAny(datetime, out DateTimeOffset dto)) return result;
                // UtcDateTime has Kind Utc, so the conversion takes its UTC branch.
                var utcValue = dto.UtcDateTime;
                return ConvertDateTimeFromLocalZone2UserZone(utcValue, timezone);

                }
            catch (Exception ex)
                {
                Log.Error(string.Format("{0}. Error message: {1}",
                    MethodInfo.GetCurrentMethod().Name, 0), ex);
                return result;
                }

            }

            private static bool TryParseAny(string input, out DateTimeOffset dto)
                {
                dto = default(DateTimeOffset);
                if (string.IsNullOrWhiteSpace(input)) return false;

                // AssumeUniversal makes input without an offset count as UTC, and
                // AdjustToUniversal turns the result to offset zero.
                var styles =
                    DateTimeStyles.AllowLeadingWhite |
                    DateTimeStyles.AllowTrailingWhite |
                    DateTimeStyles.AllowInnerWhite |
                    DateTimeStyles.AdjustToUniversal |
                    DateTimeStyles.AssumeUniversal;

                // 1) Full ISO-8601 via invariant
                if (DateTimeOffset.TryParse(input, CultureInfo.InvariantCulture, styles, out dto))
                    return true;

                // 2) Compact formats
                if (DateTimeOffset.TryParseExact(input, CompactFormats, CultureInfo.InvariantCulture, styles, out dto))
                    return true;

                // 3) All of your ISO exact formats
                if (DateTimeOffset.TryParseExact(input, IsoExactFormats, CultureInfo.InvariantCulture, styles, out dto))
                    return true;

                // 4) Best-effort: drop fractional seconds part and retry
                var withoutSecFrac = DropFractionalSeconds(input);
                // DropFractionalSeconds returns the same string instance when there is no dot, so
                // this reference check skips a needless retry.
                if (!ReferenceEquals(withoutSecFrac, input))
                    {
                    if (DateTimeOffset.TryParse(withoutSecFrac, CultureInfo.InvariantCulture, styles, out dto))
                        return true;

                    if (DateTimeOffset.TryParseExact(withoutSecFrac, IsoExactFormats, CultureInfo.InvariantCulture, styles, out dto))
                        return true;
                    }

                return false;

                }

            /// <summary>
            /// Removes fractional seconds (".SSSSSS") while preserving the timezone offset.
            /// </summary>
            private static string DropFractionalSeconds(string s)
                {
                // Example: a value ending ":12.123456789+02:00" becomes ":12+02:00". With no Z, +
                // or - after the dot, everything from the dot on is dropped.
                int dot = s.IndexOf('.');
                if (dot < 0) return s;

                // Find offset sign after fractional digits (if any)
                int offsetStart = -1;
                for (int i = dot + 1; i < s.Length; i++)
                    {
                    char c = s[i];
                    if (c == 'Z' || c == '+' || c == '-')
                        {
                        offsetStart = i;
                        break;
                        }
                    }

                // If no offset after decimal, just strip the fractional part
                if (offsetStart < 0)
                    return s.Substring(0, dot);

                // Otherwise: base + original offset
                return s.Substring(0, dot) + s.Substring(offsetStart);
                }
        }
    }
