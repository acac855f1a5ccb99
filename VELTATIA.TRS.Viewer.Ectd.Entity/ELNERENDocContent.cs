/*
 * A serialisable document-content leaf that carries a site id, a file tag and a study id, and
 * reports LeafTypes.DocContent as its leaf type. CopyFromLeaf fills in the common leaf fields from
 * another leaf, and the fields specific to this type keep their values. ElnerenLeafId and the
 * primary dossier and sequence fields exist only in memory.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ElnerenDocContent : Leaf
    {
        [DataMember]
        public string SiteId { get; set; }
        [DataMember]
        public ElnerenFileTag FileTag { get; set; }
        [DataMember]
        public string FileTagInforType { get; set; }

        public ElnerenDocContent(Submission sub, bool isInprogress)
            : base(sub, false, isInprogress)
        {
        }

        public override LeafTypes LeafType
        {
            get
            {
                return LeafTypes.DocContent;
            }
        }

        [DataMember]
        public string StudyId { get; set; }
        /// <summary>
        /// ElnerenLeafId and the primary keys below are not data members and do not survive
        /// serialisation.
        /// </summary>
        public string ElnerenLeafId { get; set; }
        public long PrimaryDossierKey { get; set; }
        public string PrimarySequenceNumber { get; set; }

        /// <summary>
        /// Copies only EctdAttributes, Title, SequenceNumber, TreeParentFullPath and Module.
        /// SiteId, FileTag, StudyId and the unserialised key fields keep their current values.
        /// </summary>
        public void CopyFromLeaf(Leaf leaf)
        {
            EctdAttributes = leaf.EctdAttributes;
            Title = leaf.Title;
            SequenceNumber = leaf.SequenceNumber;
            TreeParentFullPath = leaf.TreeParentFullPath;
            Module = leaf.Module;
        }

    }
}
