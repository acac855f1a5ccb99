using System;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A time zone a user may choose: its id and display name.
    /// </summary>
    public class TimeZoneModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }

        public TimeZoneModel Data2Model(TimeZoneInfo timeZoneInfo)
        {
            return new TimeZoneModel { Id = timeZoneInfo.Id, DisplayName = timeZoneInfo.DisplayName };
        }
    }
}
