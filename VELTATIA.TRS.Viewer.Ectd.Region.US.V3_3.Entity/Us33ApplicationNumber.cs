using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Region.US.V3_3.Entity
{
    /// <summary>An application number with its application type, as display text and as the code the DTD uses.</summary>
    [DataContract]
    public class Us33ApplicationNumber
    {
        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string ApplicationType { get; set; }

        [DataMember]
        public string ApplicationTypeCode { get; set; }
    }
}
