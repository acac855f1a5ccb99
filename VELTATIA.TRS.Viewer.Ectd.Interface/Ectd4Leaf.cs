using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>
    /// An eCTD4 document: a leaf with the document it refers to (ReferenceDocumentId), its
    /// priority in the context of use and the title and text changes a later sequence made.
    /// </summary>
    [Serializable]
    public class Ectd4Leaf : Leaf
    {
        public Ectd4Leaf()
        {
        }

        public Ectd4Leaf(Submission submission, bool isRegional, bool isInprogress)
            : base(submission, isRegional, isInprogress)
        {
        }

        public string ReferenceDocumentId { get; set; }

        public Ectd4NodeContent BelongNodeContent { get; set; }

        public List<Ectd4ReferenceObject> ReferencesObjects { get; set; } = new List<Ectd4ReferenceObject>();

        public List<DescriptionTitle> CharacterCode { get; set; }

        public string IntegrityCheck { get; set; }

        public string PriorityNumber { get; set; }

        public string UpdatePriorityNumber { get; set; }

        public string UpdateMode { get; set; }

        public string UpdatedTitle { get; set; }

        public bool IsChangeTitle { get; set; }

        public string SequenceTitleUpdated { get; set; }

        public List<string> UpdateTextAttributes { get; set; } = new List<string>();
    }
}
