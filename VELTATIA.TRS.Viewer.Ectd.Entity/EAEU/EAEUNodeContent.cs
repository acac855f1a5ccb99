/*
 * Plain property holder implementing IContent for EAEU tree nodes. It adds a name, a module and a
 * metadata string list to the members the interface requires.
 */
using VELTATIA.TRS.Viewer.Entity;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.EAEU
{
    public class EAEUNodeContent : IContent
    {
        public string Name { get; set; }

        public string Module { get; set; }

        public string Title { get; set; }

        public List<string> MetadataList { get; set; }

        public Submission Submission { get; set; }

        public string TreeParentFullPath { get; set; }

        public string SortOrder { get; set; }

        public List<DescriptionTitle> DescriptionTitle { get; set; }
    }
}
