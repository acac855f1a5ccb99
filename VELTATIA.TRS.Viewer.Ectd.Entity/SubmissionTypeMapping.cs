/*
 * Maps a sequence type to a name and a list of Section entries; Sections is not initialised, so it
 * is null until assigned.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class SubmissionTypeMapping
    {
        public string SequenceType { get; set; }
        public string Name { get; set; }
        public List<Section> Sections { get; set; }
    }

    public class Section
    {
        public string SectionName { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public string Content { get; set; }
    }
}
