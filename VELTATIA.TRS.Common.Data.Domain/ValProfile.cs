using System;
using System.CodeDom.Compiler;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class ValProfile
    {
        public long ProfileKey { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string Version { get; set; }
        public string BaseProfileName { get; set; }
        public string Owner { get; set; }
        public string Description { get; set; }
    }
}
