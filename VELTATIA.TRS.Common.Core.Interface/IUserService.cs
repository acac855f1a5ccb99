/*
 * Contract for finding a user's time zone and converting DateTime values inside objects from local
 * time to that user's. Optional lists name which properties are skipped or converted.
 */
using System;
using VELTATIA.TRS.Common.Security.Interface;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IUserService
    {
        string GetCurrentTimeZoneUser(IUser user);
        T ConvertDateTimeFromLocal2UserBaseonObject<T>(T obj, List<string> namesExcepted = null);
        IEnumerable<T> ConvertDateTimeFromLocal2UserBaseonObjects<T>(IEnumerable<T> objects, DateTimeKind? originalTimeZone = null, IEnumerable<string> properyDateTimeNames = null);

    }
}
