using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdTemplate
    {
        public long TemplateKey { get; set; }
        public string TemplateName { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        public string ParentTemplateNodeId { get; set; }
        public string TemplateXml { get; set; }

        public virtual ICollection<EctdNodegroup> EctdNodegroups { get; set; }
        
        public EctdTemplate()
        {
            EctdNodegroups = new List<EctdNodegroup>();
        }
    }
}
