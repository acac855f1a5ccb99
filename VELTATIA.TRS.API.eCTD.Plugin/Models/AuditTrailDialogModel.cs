namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// One audit trail entry as the audit trail dialog lists it; the date is in the user's time zone.
    /// </summary>
    public class AuditTrailDialogModel
    {
        public string Action { get; set; }
        public string ActionBy { get; set; }
        public string ActionDate { get; set; }
    }
}
