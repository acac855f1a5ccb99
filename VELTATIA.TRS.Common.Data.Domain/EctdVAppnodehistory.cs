using System;
using System.CodeDom.Compiler;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdVAppnodehistory
    {
        public long HistoryKey { get; set; }
        public long SubjectKey { get; set; }
        public long SubjectType { get; set; }
        public long ActionCode { get; set; }
        public string UserName { get; set; }
        public DateTime ActionDate { get; set; }
        public string ReasonForChange { get; set; }
        public string StringResourceId { get; set; }
        public string Param0 { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
    }
}
