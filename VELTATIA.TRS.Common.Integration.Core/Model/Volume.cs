/*
 * Named volume with a URI for data contract serialization; ToString gives "Vol1 (x)" for Name Vol1
 * and Uri x.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    [DataContract]
    public class Volume
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Uri { get; set; }

        public override string ToString()
        {
            return $"{Name} ({Uri})";
        }
    }
}
