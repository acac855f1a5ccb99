using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class IpubMetadataentRy
    {
        public long Metadataentrykey { get; set; }
        public long Publicationkey { get; set; }
        public string Metadataentryname { get; set; }
        public double? Sortorder { get; set; }
        public int? Isdeleted { get; set; }
        public long? Parententrykey { get; set; }
        public string Category { get; set; }

        public virtual ICollection<IpubMetadata> IpubMetadatas { get; set; }

        public IpubMetadataentRy()
        {
            Isdeleted = 0;
            IpubMetadatas = new List<IpubMetadata>();
        }
    }
}
