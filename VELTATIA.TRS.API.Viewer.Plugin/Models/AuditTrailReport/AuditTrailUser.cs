namespace VELTATIA.TRS.API.Viewer.Plugin.Models.AuditTrailReport
{
    /// <summary>
    /// A user to filter the audit trail report by.
    /// </summary>
    public class AuditTrailUser
    {
        public long ID { get; set; }
        public string Name { get; set; }
    }
}
