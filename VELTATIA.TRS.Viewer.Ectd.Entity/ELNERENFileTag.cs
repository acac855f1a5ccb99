/*
 * A serialisable file tag with name, title, description and realm, plus a Deprecated flag and a
 * SortOrder number; ElnerenDocContent holds one in its FileTag property.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ElnerenFileTag
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Realm { get; set; }
        [DataMember]
        public bool Deprecated { get; set; }
        [DataMember]
        public int SortOrder { get; set; }
    }
}
