using System.CodeDom.Compiler;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdSubmission
    {
        public long SubmissionKey { get; set; }
        public long ApplicationKey { get; set; }
        public long? SequenceNumber { get; set; }
        public string Description { get; set; }
        public string Destination { get; set; }
        public string DefaultCopyFolder { get; set; }
        public string DefaultOutputFolder { get; set; }
        public long? Status { get; set; }
        public int? IsDeleted { get; set; }
        public DateTime? CreationDate { get; set; }
        public string LocatorId { get; set; }
        public long? IsDetached { get; set; }
        
        public virtual ICollection<EctdComment> EctdComments { get; set; }
        public virtual ICollection<EctdFoldernode> EctdFoldernodes { get; set; }
        public virtual ICollection<EctdLeafnode> EctdLeafnodes { get; set; }
        public virtual ICollection<EctdNodegroup> EctdNodegroups { get; set; }
        public virtual ICollection<EctdSubmissionhistory> EctdSubmissionhistories { get; set; }
        public virtual EctdApplication EctdApplication { get; set; }

        public EctdSubmission()
        {
            IsDeleted = 0;
            EctdComments = new List<EctdComment>();
            EctdFoldernodes = new List<EctdFoldernode>();
            EctdLeafnodes = new List<EctdLeafnode>();
            EctdNodegroups = new List<EctdNodegroup>();
            EctdSubmissionhistories = new List<EctdSubmissionhistory>();
        }
    }
}
