using System;
using System.CodeDom.Compiler;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class VelvovoMissingdatahistory
    {
        public long Historykey { get; set; }
        public long Missingdatakey { get; set; }
        public long Actioncode { get; set; }
        public string Username { get; set; }
        public DateTime Actiondate { get; set; }
        public string Reasonforchange { get; set; }
        public string Stringresourceid { get; set; }
        public string Param0 { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
    }
}
