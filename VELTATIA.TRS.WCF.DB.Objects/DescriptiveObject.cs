/*
 * Describes an item by name, version, old type and description for data contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DB.Objects
{
    [DataContract]
    public class DescriptiveObject
    {
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Tag has no DataMember attribute, so it is left out when serialized.
        /// </summary>
        public object Tag { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string OldType { get; set; }
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Returns Description unchanged, so an unset description gives null.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }
}
