/*
 * Represents one audit trail record as a data contract. Every property is a DataMember, so all of
 * them are serialized.
 */
using System;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.AuditTrail.Entity
{
    [DataContract]
    public class AuditTrailEntity : BaseEntity
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Nullable, so a record may carry no timestamp at all.
        /// </summary>
        [DataMember]
        public DateTime? AuditDateTime { get; set; }

        [DataMember]
        public ActionType ActionType { get; set; }

        [DataMember]
        public ObjectType ObjectType { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Parameters is a plain string, and nothing here parses or checks its contents.
        /// </summary>
        [DataMember]
        public string Parameters { get; set; }

    }
}
