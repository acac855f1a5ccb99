/*
 * Content node for a folder defined by an ICH metadata group; unless a title is set, the title is
 * built from that group's name and value pairs.
 */
using VELTATIA.TRS.Viewer.Entity;
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class MetadataFolder : Content
    {
        [DataMember]
        public IchMetadataGroup MetadataGroup { get; set; }
        private string _metadataTitle = string.Empty;
        /// <summary>
        /// MetadataGroup and MetaDataAttributes both start empty, and the base constructor sets
        /// Submission and OriginalContent.
        /// </summary>
        public MetadataFolder(Submission sub)
            : base(sub)
        {
            MetadataGroup = new IchMetadataGroup();
            MetaDataAttributes = new Dictionary<string, string>(); 
        }
        [DataMember]
        public override string Title {
            // Joins name:value pairs with spaces in OrderMetadata order and skips the Appendix 32A
            // folder name entry; substance=X and product-name=Y give substance:X product-name:Y. A
            // non-empty result is cached, so later changes to the group show only after Title is
            // set to null or empty.
            get {
                if (string.IsNullOrEmpty(_metadataTitle))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var metadata in MetadataGroup.MetaList)
                    {
                        if (metadata.Name == "Appendix 32A Metadata Folder Name") { }
                        else
                            sb.AppendFormat("{0}:{1} ", metadata.Name, metadata.Value);
                    }
                    _metadataTitle = sb.ToString().TrimEnd();
                }
                return _metadataTitle; }
            set { _metadataTitle = value; }
        }
        [DataMember]
        public string DisplayTitle { get; set; }
        [DataMember]
        public string NodeName { get; set; }
        [DataMember]
        public Dictionary<string, string> MetaDataAttributes { get; set; }

    }
}
