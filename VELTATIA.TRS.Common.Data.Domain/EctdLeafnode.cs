using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdLeafnode
    {
        public long LeafNodeKey { get; set; }
        public long FolderNodeKey { get; set; }
        public long? SubmissionKey { get; set; }
        public string Title { get; set; }
        public double? SortOrder { get; set; }
        public long? DmsRenditionKey { get; set; }
        public string Checksum { get; set; }
        public string LeafId { get; set; }
        public string Operation { get; set; }
        public string ModifiedFile { get; set; }
        public string XlinkHref { get; set; }
        public long? LifecycleOrigin { get; set; }
        public long? LeafNodeStatus { get; set; }
        public long? ReferenceLeafNodeKey { get; set; }
        public long? NodeGroupKey { get; set; }
        public long? LeafType { get; set; }
        public string FileTag { get; set; }
        public string SiteId { get; set; }
        public int? IsDeleted { get; set; }
        public long? FileLocator { get; set; }
        public long? PropertyKey { get; set; }
        
        public virtual ICollection<EctdComment> EctdComments { get; set; }
        public virtual ICollection<EctdLeafnodehistory> EctdLeafnodehistories { get; set; }
        public virtual EctdFoldernode EctdFoldernode { get; set; }
        public virtual EctdSubmission EctdSubmission { get; set; }
        public virtual VelvovoProperty VelvovoProperty { get; set; }
   
        public EctdLeafnode()
        {
            IsDeleted = 0;
            EctdComments = new List<EctdComment>();
            EctdLeafnodehistories = new List<EctdLeafnodehistory>();
        }
    }
}
