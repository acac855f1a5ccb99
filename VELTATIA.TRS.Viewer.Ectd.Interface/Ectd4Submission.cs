using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>An eCTD4 submission; it may be part of a grouped submission (primary and non-primary).</summary>
    [Serializable]
    public class Ectd4Submission : Submission, IGroupSubmission
    {
        private GroupedSubmissionType _groupedSubmissionType = GroupedSubmissionType.Normal;

        public Ectd4Submission()
        {
        }

        public Ectd4Submission(string regionName)
            : base(regionName)
        {
        }

        public override GroupedSubmissionType GroupedSubmissionType
        {
            get => _groupedSubmissionType;
            set => _groupedSubmissionType = value;
        }

        public Submission PrimarySubmission { get; set; }

        public Submission NonPrimarySubmission { get; set; }

        /// <summary>The keyword references (codes and display names) the sequence's submission unit declares.</summary>
        public List<Ectd4ReferenceObject> KeyReferences { get; set; }
    }
}
