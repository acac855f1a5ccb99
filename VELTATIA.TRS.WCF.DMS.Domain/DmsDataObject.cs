/*
 * Serializable holder of an untyped data object, together with a string that names its format.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    public class DmsDataObject : DmsBase
    {
        [DataMember]
        public string Format { get; set; }

        [DataMember]
        public object Data { get; set; }
    }
}
