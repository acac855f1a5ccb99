/*
 * Serializable directory node that links to its parent directory; reference tracking writes a
 * shared parent only once.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract(IsReference = true)]
    public class DirectoryInfo : FileSystemInfo
    {
        [DataMember]
        public DirectoryInfo Parent { get; set; }
    }
}
