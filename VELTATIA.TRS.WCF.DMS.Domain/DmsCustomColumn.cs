/*
 * Serializable pair naming a document type and an attribute, both as plain strings.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    public class DmsCustomColumn
    {
        [DataMember]
        public string DocumentType { get; set; }

        [DataMember]
        public string Attribute { get; set; }
    }
}
