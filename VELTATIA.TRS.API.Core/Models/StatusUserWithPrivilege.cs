using System;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// An active user counted for a licence seat. LastLogonDateString is the last logon as the
    /// user row gives it as text; LastLogonDate is that text read back, null when it is empty or
    /// not a date.
    /// </summary>
    public class StatusUserWithPrivilege
    {
        public string UserName { get; set; }

        public string LastLogonDateString { get; set; }

        public bool Valid { get; set; }

        public DateTime? LastLogonDate
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(LastLogonDateString, out date) ? date : null;
            }
        }
    }
}
