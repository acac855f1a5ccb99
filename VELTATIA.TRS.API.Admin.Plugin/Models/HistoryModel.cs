using VELTATIA.TRS.Common.AuditTrail.Base;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// One audit trail entry as shown: the action text, who did it and when.
    /// </summary>
    public class HistoryModel
    {
        public string Action { get; set; }
        public string ActionBy { get; set; }
        public string ActionDate { get; set; }

        public HistoryModel()
        {
        }

        /// <summary>
        /// The date is the entry's log date as it stands, which the caller has already moved into
        /// the user's time zone.
        /// </summary>
        public HistoryModel(TrsHistory history, string action)
        {
            Action = action;
            ActionBy = history.UserName;
            ActionDate = history.LogDate.ToString();
        }
    }
}
