using System.Linq;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a document, folder or volume attribute.
    /// </summary>
    [DataContract]
	public class DmsAttribute : DmsAttributeInfo
	{
        /// <summary>
        /// Throws if Values is null; returns null when the list is empty or its first entry is
        /// null.
        /// </summary>
        public object FirstValue => this.Values.FirstOrDefault();

        /// <summary>
        /// Id of the Owner of an attribute.
        /// </summary>
        [DataMember]
        public string OwnerObjectID { get; set; }

        /// <summary>
        /// Additional Info Object ID Info.
        /// Saving in DB is required as additional Information (ObjectID, Volume) not each client retrieves them with each get.
        /// </summary>
        [DataMember]
        public DmsVolume Volume { get; set; }
    }
}
