/*
 * IRegion implementation with virtual, mostly serialized properties that describe a region, its
 * versions and its related sequences. Each read of the metadata list returns it sorted by
 * Metadata.OrderMetadata. GetMetadatas is virtual, so subclasses can supply their own list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract]
    public class GeneralRegion : IRegion
    {
        public GeneralRegion()
        {
            Metadatas = new List<Metadata>();
        }
        [DataMember]
        public virtual string Description { get; set; }
          [DataMember]
        public virtual string DTDVersion { get; set; }
        /// <summary>
        /// This is not a data member, so the data contract does not carry it.
        /// </summary>
        public virtual string RegionName
        {
            get;
            set;
        }
        [DataMember]
        public virtual string RegionVersion { get; set; }
        [DataMember]
        public List<string> RelatedSequence { get; set; }
        [DataMember]
        public string SubmissionType { get; set; }

        private List<Metadata> _metadatas = new List<Metadata>(); 
        [DataMember]
        public string DTDVersionDescription { get; set; }
        [DataMember]
        public List<Metadata> Metadatas {
            get {
                // Each read stores and returns a newly sorted list, so a list obtained earlier is
                // no longer the stored one after the next read.
                _metadatas= Metadata.OrderMetadata(_metadatas);
                return _metadatas; 
            }
            set { _metadatas = value; } 
        }

        public string SubmissionUnitType { get; set; }
        

        public virtual List<Metadata> GetMetadatas()
        {
            return Metadatas;
        }
    }
}
