/*
 * Holds a non-primary submission's application and sequence names, numbers and keys; the
 * constructor starts every key at -1, so an unassigned key reads -1 rather than 0.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class NonPrimarySubmissionInfo
    {
        public NonPrimarySubmissionInfo()
        {
            GroupedSubmissionKey = -1;
            DossierKey = -1;
            SequenceKey = -1;
            PriSequenceKey = -1;
        }

        public Int64 GroupedSubmissionKey { get; set; }

        public String ApplicationName { get; set; }

        public String ApplicationNumber { get; set; }

        public String SequenceNumber { get; set; }

        public Int64 DossierKey { get; set; }

        public Int64 SequenceKey { get; set; }

        public String ApplicationType { get; set; }

        public Int64 PriSequenceKey { get; set; }
    }
}
