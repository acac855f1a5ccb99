using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Describes a document object.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(DmsDocumentInfo))]
    [KnownType(typeof(DmsObject))]
    [KnownType(typeof(DmsVersion))]
    [KnownType(typeof(DmsFolderObj))]
    [KnownType(typeof(DmsFile))]
    [KnownType(typeof(DmsFolderInfo))]
    [KnownType(typeof(DmsFolder))]
    [KnownType(typeof(DmsCompound))]
    public class DmsObjectInfo : DmsBase
    {
        /// <summary>
        /// Gets the object id.
        /// </summary>
        [DataMember]
        public string ObjectID { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets the date and time when the repository object was created.
        /// </summary>
        /// <value>The time of the creation.</value>
        [DataMember]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets the date and time when the repository object was last changed.
        /// </summary>
        /// <value>The last time the object was changed.</value>
        [DataMember]
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// Gets the full names (= paths).
        /// </summary>
        /// <value>The list of full names or an empty list.</value>
        [DataMember]
        public IList<string> FullNames { get; set; }

        /// <summary>
        /// Gets the native native objectype, e.g. User, DocumentObject, Document, Folder.
        /// </summary>
        /// <value>The type of the native.</value>
        [DataMember]
        public string NativeType { get; set; }

        /// <summary>
        /// Gets the volume the object belongs to.
        /// </summary>
        /// <value>The volume.</value>
        [DataMember]
        public DmsVolume Volume { get; set; }
    }
}
