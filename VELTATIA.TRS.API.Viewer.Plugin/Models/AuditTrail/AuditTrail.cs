using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.AuditTrail
{
    /// <summary>
    /// An audit event the client logs; a missing AuditDateTime is stamped with the server time.
    /// </summary>
    public class AuditTrail
    {
        public string UserName { get; set; }

        public DateTime? AuditDateTime { get; set; }

        public ActionType ActionType { get; set; }

        public ObjectType ObjectType { get; set; }

        public string Description { get; set; }

        public string Parameters { get; set; }
    }
}
