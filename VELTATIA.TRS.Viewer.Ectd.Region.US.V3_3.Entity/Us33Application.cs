using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Region.US.V3_3.Entity
{
    /// <summary>
    /// One application of a US 3.3 sequence: its number and type, and the submission it gets. The
    /// application that holds the files (IsContainingFiles) is the primary one; the others are the
    /// applications the grouped submission is also filed to.
    /// </summary>
    [DataContract]
    public class Us33Application
    {
        [DataMember]
        public Us33ApplicationNumber ApplicationNumber { get; set; } = new Us33ApplicationNumber();

        [DataMember]
        public string SubmissionNumber { get; set; }

        [DataMember]
        public string SubmissionType { get; set; }

        [DataMember]
        public bool IsContainingFiles { get; set; }
    }
}
