using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.Report
{
    /// <summary>
    /// Annotation
    /// </summary>
    [DataContract]
    public class Annotation
    {
        /// <summary>
        ///  Key of Annotation
        /// </summary>
        [DataMember]
        public int Key { get; set; }

        /// <summary>
        /// Rendition Key of Annotation
        /// </summary>
        [DataMember]
        public int RenditionKey { get; set; }

        /// <summary>
        /// Author of Annotation
        /// </summary>
        [DataMember]
        public string Author { get; set; }

        /// <summary>
        /// Owner of Annotation
        /// </summary>
        [DataMember]
        public string Owner { get; set; }

        /// <summary>
        /// Data of Annotation
        /// </summary>
        [DataMember]
        public byte[] Data { get; set; }

        /// <summary>
        /// Private Data of Annotation
        /// </summary>
        [DataMember]
        public byte[] PrivateData { get; set; }

        /// <summary>
        /// Is Migrated
        /// </summary>
        [DataMember]
        public bool IsMigrated { get; set; }

        /// <summary>
        /// Is Deleted
        /// </summary>
        [DataMember]
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// Annotation Type Entity
    /// </summary>
    public class AnnotationType
    {
        /// <summary>
        /// Annotation Type Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Annotation Type Value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Enable Flag
        /// </summary>
        public bool Enable { get; set; }
    }
}
