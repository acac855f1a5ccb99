using System;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A time zone offered to the user, by id and display name.
    /// </summary>
    public class TimeZoneModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }

        public TimeZoneModel Data2Model(TimeZoneInfo data)
        {
            return new TimeZoneModel()
            {
                Id = data.Id,
                DisplayName = data.DisplayName
            };
        }
    }
}
