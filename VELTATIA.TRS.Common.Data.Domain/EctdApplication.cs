using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;


namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdApplication
    {
        public long ApplicationKey { get; set; }
        public string ApplicationName { get; set; }
        public int ApplicationNumber { get; set; }
        public string ApplicationType { get; set; }
        public string Description { get; set; }
        public int? IsDeleted { get; set; }
        public DateTime? CreationDate { get; set; }
        
        public virtual ICollection<EctdApplicationhistory> EctdApplicationhistories { get; set; }
        public virtual ICollection<EctdSubmission> EctdSubmissions { get; set; }
   
        public EctdApplication()
        {
            IsDeleted = 0;
            EctdApplicationhistories = new List<EctdApplicationhistory>();
            EctdSubmissions = new List<EctdSubmission>();
        }
    }
}
