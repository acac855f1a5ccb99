using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Maps a user to credentials for one DMS, volume and path.
    /// </summary>
    [DataContract]
    public class DmsMapping
    {
        /// <summary>
        /// Identifies the DMS this mapping applies to.
        /// </summary>
        [DataMember]
        public string Dms { get; set; }

        /// <summary>
        /// Volume within that DMS.
        /// </summary>
        [DataMember]
        public string Volume { get; set; }

        /// <summary>
        /// Gets or sets the name of the mapped user.
        /// </summary>
        /// <value>The name of the mapped user.</value>
        [DataMember]
        public string MappedUserName { get; set; }

        /// <summary>
        /// Gets or sets the encrypted password.
        /// </summary>
        /// <value>The encrypted password.</value>
        [DataMember]
        public string EncryptedPassword { get; set; }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <value>The domain.</value>
        [DataMember]
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [DataMember]
        public string Path { get; set; }
    }
}
