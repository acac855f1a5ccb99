using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Really represents a repository. A volume is the main point of entry into a document repository. 
    /// It is from a volume that users establish sessions that allow them to control and browse a document
    /// repository. The volume serves as the document repository root object.
    /// </summary>
    [DataContract(IsReference = true)]
    public class DmsVolume : DmsBase
    {
        /// <summary>
        /// Gets or sets the name of the volume.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the user that is logged on the volume.
        /// </summary>
        /// <value>The name of the user.</value>
        [DataMember]
        public string LogOnName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is logged on.
        /// </summary>
        /// <value><c>true</c> if this instance is logged on; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsLoggedOn { get; set; }

        /// <summary>
        /// Gets or sets the root folder of the repository.
        /// </summary>
        /// <value>The root folder.</value>
        [DataMember]
        public DmsFolder RootFolder { get; set; }

        /// <summary>
        /// Gets or sets the document types.
        /// </summary>
        /// <value>The document types.</value>
        [DataMember]
        public IList<DocumentType> DocumentTypes { get; set; }

        /// <summary>
        /// Gets or sets the search criteria.
        /// </summary>
        /// <value>The search criteria.</value>
        [DataMember]
        public IList<AttributeType> SearchCriteria { get; set; }
    }
}
