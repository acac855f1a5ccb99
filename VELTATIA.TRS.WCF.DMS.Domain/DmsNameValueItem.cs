/*
 * Serializable string name/value pair, used by DmsLogEntry for template arguments.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract(IsReference = true)]
    public class DmsNameValueItem : DmsBase
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
