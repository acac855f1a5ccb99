using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdFoldernode
    {
        public long FolderNodeKey { get; set; }
        public long NodeGroupKey { get; set; }
        public long? SubmissionKey { get; set; }
        public string TemplateNodeId { get; set; }
        public string Url { get; set; }
        public string FolderPath { get; set; }
        public long? FolderNodeStatus { get; set; }
        public int? IsDeleted { get; set; }
        
        public virtual ICollection<EctdFoldernodehistory> EctdFoldernodehistories { get; set; }
        public virtual ICollection<EctdLeafnode> EctdLeafnodes { get; set; }
        public virtual EctdNodegroup EctdNodegroup { get; set; }
        public virtual EctdSubmission EctdSubmission { get; set; }

        public long IndexTmp { get; set; }
   
        public EctdFoldernode()
        {
            IsDeleted = 0;
            EctdFoldernodehistories = new List<EctdFoldernodehistory>();
            EctdLeafnodes = new List<EctdLeafnode>();
        }
    }
}
