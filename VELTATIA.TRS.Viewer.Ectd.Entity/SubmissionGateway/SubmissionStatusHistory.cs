/*
 * One history entry: a status, the action taken and when it happened.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway
{
    public class SubmissionStatusHistory
    {
        public string Status { get; set; }
        public string Action { get; set; }
        public DateTime ActionDate { get; set; }
    }
}
