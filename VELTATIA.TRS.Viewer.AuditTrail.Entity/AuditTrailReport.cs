/*
 * Holds one page of audit trail results together with TotalRecord, which is set on its own and not
 * derived from AuditTrailList.Count.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.AuditTrail.Entity
{
    [DataContract]
    public class AuditTrailReport
    {
        [DataMember]
        public List<AuditTrailEntity> AuditTrailList { get; set; }

        [DataMember]
        public long TotalRecord { get; set; }

        public AuditTrailReport()
        {
            // The constructor starts with an empty list so records can be added without a null
            // check.
            this.AuditTrailList = new List<AuditTrailEntity>();
        }
    }
}
