using System;
using System.CodeDom.Compiler;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdMetadata
    {
        public long MetadataKey { get; set; }
        public long NodeGroupKey { get; set; }
        public string MetadataName { get; set; }
        public string MetadataValue { get; set; }
        public double? SortOrder { get; set; }
        public int? IsHidden { get; set; }
        public string MetadataFile { get; set; }
        public DateTime? LastUpdate { get; set; }
        
        public virtual EctdNodegroup EctdNodegroup { get; set; }
    }
}
