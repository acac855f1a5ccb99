/*
 * One serialisable category entry; ElnerenCategoryCollection matches on its Name and Value and
 * returns Value from lookups.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ElnerenCategory
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string InfoType { get; set; }
        [DataMember]
        public string Value { get; set; }
    }
}
