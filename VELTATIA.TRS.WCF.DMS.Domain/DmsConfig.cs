/*
 * Serializable string key/value pair; reference tracking writes a shared instance only once.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract(IsReference = true)]
    public class DmsConfig
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
