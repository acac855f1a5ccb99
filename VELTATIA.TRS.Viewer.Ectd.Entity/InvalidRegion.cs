/*
 * IRegion whose RegionName is fixed to Invalid Region. SubmissionType and Description always read
 * empty and discard writes. Like GeneralRegion, its metadata list is sorted with
 * Metadata.OrderMetadata on each read. The constructor starts both lists empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract]
    public class InvalidRegion : IRegion
    {
        public InvalidRegion()
        {
            Metadatas = new List<Metadata>();
            RelatedSequence = new List<string>();
        }
        [DataMember]
        public string DTDVersion { get; set; }

        [DataMember]
        public string RegionVersion { get; set; }

        public string RegionName { get { return "Invalid Region"; } }
        [DataMember]
        public string SubmissionType
        {
            // The setter discards its value, so an assigned or deserialized type is never kept.
            get { return string.Empty; }
            set { }
        }
        [DataMember]
        public List<string> RelatedSequence { get; set; }
        [DataMember]
        public string Description
        {
            get { return string.Empty; }
            set { }
        }

        private List<Metadata> _metadatas = new List<Metadata>();
        [DataMember]
        public List<Metadata> Metadatas
        {
            get {
                _metadatas = Metadata.OrderMetadata(_metadatas);
                return _metadatas; }
            set { _metadatas = value; }
        }

        public string SubmissionUnitType { get; set; }

        public List<Metadata> GetMetadatas()
        {
            return Metadatas;
        }
    }
}
