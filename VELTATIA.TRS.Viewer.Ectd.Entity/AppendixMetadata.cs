/*
 * Exposes appendix metadata as typed string properties stored in the inherited MetaDataList
 * dictionary, each under a fixed key. Through the base GetValue and SetValue, reads give an empty
 * string for an absent key, and writes of null or empty leave any earlier entry unchanged.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class AppendixMetadata : MetaDataGroup
    {
        
        [DataMember]
        public string Product
        {
            get { return GetValue("product-name"); }
            set { SetValue("product-name", value); }
        }

        [DataMember]
        public string DosageForm
        {
            get { return GetValue("dosageform"); }
            set { SetValue("dosageform", value); }
        }

        [DataMember]
        public string Manufacturer
        {
            get { return GetValue("manufacturer"); }
            set { SetValue("manufacturer",value); }
        }

        [DataMember]
        public string Substance
        {
            get { return GetValue("substance");}
            set { SetValue("substance",value); }
        }
        /// <summary>
        /// This key is the same one MetadataFolder.Title skips when it builds a folder title.
        /// </summary>
        [DataMember]
        public string MetadataFolderName
        {
            get { return GetValue("Appendix 32A Metadata Folder Name"); }
            set { SetValue("Appendix 32A Metadata Folder Name", value); }
        }
    }
}
