using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>
    /// A folder of the eCTD4 outline: a module code, a context of use or a keyword (metadata)
    /// node. NodeType holds the NodeType name; ReferenceObjects are the keywords the node stands for.
    /// </summary>
    [Serializable]
    public class Ectd4NodeContent : IContent
    {
        public string Name { get; set; }

        public string NodeType { get; set; }

        public string Module { get; set; }

        public string CodeSystem { get; set; }

        public string Title { get; set; }

        public Submission Submission { get; set; }

        public string TreeParentFullPath { get; set; }

        public string SortOrder { get; set; }

        public List<DescriptionTitle> DescriptionTitle { get; set; } = new List<DescriptionTitle>();

        public List<DescriptionTitle> UpdatedDescriptionTitle { get; set; } = new List<DescriptionTitle>();

        public List<string> MetadataList { get; set; } = new List<string>();

        public List<Ectd4ReferenceObject> ReferenceObjects { get; set; } = new List<Ectd4ReferenceObject>();
    }
}
