/*
 * Content item for a placeholder folder; its display title is serialized, while its template id is
 * not.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class PlaceHolderFolder : Content
    {
        [DataMember]
        public string DisplayTitle { get; set; }
        public string PlaceHolderTemplateId { get; set; }

        public PlaceHolderFolder(Submission sub)
            : base(sub)
        {
        }

        public PlaceHolderFolder CreateShallowCopy()
        {
            // MemberwiseClone shares every reference-typed field with the original.
            return (PlaceHolderFolder)MemberwiseClone();
        }
    }
}
