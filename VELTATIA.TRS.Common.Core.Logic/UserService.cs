/*
 * Finds the logged-on user's time zone id and uses reflection to rewrite objects' DateTime
 * properties into that zone, in place. The zone comes from the "Time Zone" value of the user's
 * subkey under Users in the "User Logon" registry. If the lookup misses or fails, the server's
 * local zone id is used instead. Each public conversion reads the zone once per call and hands it
 * to ConvertDateTimes for every object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Shows dates and times in the logged-on user's time zone: the "Time Zone" value of the user's
    /// key under the "User Logon" registry's users, else the server's zone.
    /// </summary>
    public class UserService : IUserService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string UserLogonFactoryKey = "User Logon";
        private const string TimeZone = "Time Zone";

        [Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }

        [Dependency]
        public Func<ILoginService> GetLoginService { get; set; }

        public string GetCurrentTimeZoneUser(IUser user)
        {
            string timeZone = null;
            try
            {
                if (user != null)
                {
                    // The user name is matched case-sensitively; a missing key or value leaves
                    // timeZone null.
                    timeZone = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey).Users.OpenSubKey(user.DataModel.UserName)?.GetValue(TimeZone)?.ToString();
                }
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so the caller still gets a zone id.
                Log.Error("Failed to load user timezone", e);
            }
            return string.IsNullOrEmpty(timeZone) ? TimeZoneInfo.Local.Id : timeZone;
        }

        public T ConvertDateTimeFromLocal2UserBaseonObject<T>(T obj, List<string> namesExcepted = null)
        {
            if (obj == null) return obj;
            string timeZone = GetCurrentTimeZoneUser(GetLoginService().User);
            // namesExcepted lists properties to skip, and null means all are converted. The
            // value's own kind is kept, and the same object is returned after being changed.
            ConvertDateTimes(obj, property => namesExcepted == null || !namesExcepted.Contains(property.Name), null, timeZone);
            return obj;
        }

        public IEnumerable<T> ConvertDateTimeFromLocal2UserBaseonObjects<T>(IEnumerable<T> objects, DateTimeKind? originalTimeZone = null, IEnumerable<string> properyDateTimeNames = null)
        {
            // Null input gives an empty list. Null items are kept in the result but not converted.
            // Here the name list picks which properties to convert, the opposite of namesExcepted.
            var list = objects?.ToList() ?? new List<T>();
            string timeZone = GetCurrentTimeZoneUser(GetLoginService().User);
            foreach (T obj in list.Where(o => o != null))
            {
                ConvertDateTimes(obj, property => properyDateTimeNames == null || properyDateTimeNames.Contains(property.Name), originalTimeZone, timeZone);
            }
            return list;
        }

        /// <summary>
        /// Converts the readable and writable DateTime and DateTime? properties the filter lets
        /// through; a given kind replaces the kind the values carry.
        /// </summary>
        private static void ConvertDateTimes(object obj, Func<PropertyInfo, bool> filter, DateTimeKind? kind, string timeZone)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && (p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?)) && filter(p)))
            {
                // A null DateTime? fails this pattern and is left unchanged.
                if (property.GetValue(obj) is DateTime value)
                {
                    // SpecifyKind keeps the ticks and only relabels the kind before the helper
                    // gets the value.
                    property.SetValue(obj, DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(kind.HasValue ? DateTime.SpecifyKind(value, kind.Value) : value, timeZone));
                }
            }
        }
    }
}
