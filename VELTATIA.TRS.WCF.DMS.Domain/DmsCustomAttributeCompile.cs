using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// A custom DMS attribute set on the compiled output of a job: the attribute name and the
    /// value to write.
    /// </summary>
    [DataContract]
    public class DmsCustomAttributeCompile
    {
        [DataMember]
        public string DmsAttribute { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
