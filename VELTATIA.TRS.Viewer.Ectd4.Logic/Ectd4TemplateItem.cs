/*
 * Data holders filled by Ectd4TemplateIds.LoadTemplate: a template's identification fields plus
 * its codes keyed by code, and each code's descriptions by language, extra columns by name and
 * numeric sort order.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    public class Ectd4TemplateItem
    {
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string CanonicalVersionUri { get; set; }
        public string TermName { get; set; }
        public Dictionary<string, Ectd4SimpleCodeItem> SimpleCodeList { get; set; }
    }

    public class Ectd4SimpleCodeItem
    {
        public string Code { get; set; }
        public Dictionary<string, string> Description { get; set; }
        public Dictionary<string, string> Metadatas { get; set; }
        public double SortOrder { get; set; }
    }
}
