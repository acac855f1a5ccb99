using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdNodegroup
    {
        public long NodeGroupKey { get; set; }
        public long SubmissionKey { get; set; }
        public long TemplateKey { get; set; }
        public long? ParentKey { get; set; }
        public string ParentTemplateNodeId { get; set; }
        public double? SortOrder { get; set; }
        public int? IsDeleted { get; set; }
        
        public virtual ICollection<EctdFoldernode> EctdFoldernodes { get; set; }
        public virtual ICollection<EctdMetadata> EctdMetadatas { get; set; }
        public virtual EctdSubmission EctdSubmission { get; set; }
        public virtual EctdTemplate EctdTemplate { get; set; }
        
        public EctdNodegroup()
        {
            IsDeleted = 0;
            EctdFoldernodes = new List<EctdFoldernode>();
            EctdMetadatas = new List<EctdMetadata>();
        }
    }
}
