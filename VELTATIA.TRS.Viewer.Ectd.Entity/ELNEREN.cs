/*
 * Models a study-level leaf that gathers category values, document contents and child leaf ids
 * under one study id, title and version, and reports LeafTypes.Study as its leaf type. The
 * constructor creates all three collections empty, so callers can add to them straight away, and
 * IsReference keeps shared objects as single references when serialised.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{

    [DataContract(IsReference = true)]
    public class ELNEREN : Leaf
    {
        [DataMember]
        public ElnerenCategoryCollection ElnerenCategories { get; set; }
        [DataMember]
        public string StudyId { get; set; }
        [DataMember]
        public string StudyTitle { get; set; }
        [DataMember]
        public string ElnerenVersion { get; set; }

        public override LeafTypes LeafType
        {
            get
            {
                return LeafTypes.Study;
            }
        }

        [DataMember]
        public List<ElnerenDocContent> DocContents { get; set; }

        /// <summary>
        /// Carries no DataMember attribute, so these ids are not written when the leaf is
        /// serialised.
        /// </summary>
        public List<string> ElnerenChildrenLeafIds { get; set; }
        /// <summary>
        /// Passes false as the second base argument, the same value ElnerenDocContent passes.
        /// </summary>
        public ELNEREN(Submission sub, bool isInprogress)
            : base(sub, false, isInprogress)
        {
            ElnerenCategories = new ElnerenCategoryCollection();
            DocContents = new List<ElnerenDocContent>();
            ElnerenChildrenLeafIds = new List<string>();
        }
    }
}
