using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>
    /// One application a grouped eCTD4 submission unit names: the primary application it is sent
    /// for, or (IsNonSubmission) another application the same sequence is filed to.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Application
    {
        [DataMember]
        public string ApplicationNumber { get; set; }

        [DataMember]
        public string ApplicationType { get; set; }

        [DataMember]
        public string SequenceNumber { get; set; }

        [DataMember]
        public string SubmissionType { get; set; }

        [DataMember]
        public bool IsNonSubmission { get; set; }
    }
}
