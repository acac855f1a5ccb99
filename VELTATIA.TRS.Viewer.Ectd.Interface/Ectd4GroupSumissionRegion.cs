using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>
    /// The regional part of an eCTD4 sequence that belongs to a grouped submission: the primary
    /// application's number and type, and every application the submission unit names.
    /// </summary>
    [DataContract]
    public class Ectd4GroupSumissionRegion : Ectd4Region
    {
        [DataMember]
        public string ApplicationNumber { get; set; }

        [DataMember]
        public string ApplicationType { get; set; }

        [DataMember]
        public List<Application> Applications { get; set; } = new List<Application>();
    }
}
