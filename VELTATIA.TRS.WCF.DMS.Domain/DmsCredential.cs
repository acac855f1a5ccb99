/*
 * Carries DMS logon data across the service boundary: a user name, a password, a default domain, a
 * repository name and a list of per-path mappings. Each mapping holds a mapped user and an
 * encrypted password. The four-argument constructor builds a single mapping from its arguments,
 * and HasDmsMapping reports whether any mapping is present.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    public class DmsCredential
    {
        public const string AccessTokenUserName = "#accessToken#";

        /// <summary>
        /// Gets or sets the dms mappings.
        /// </summary>
        /// <value>The dms mappings.</value>
        [DataMember]
        public IList<DmsMapping> DmsMappings { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// The Active Directory root context.
        /// </summary>
        [DataMember]
        public string DefaultDomain { get; set; }

        public DmsCredential()
        {
        }
        /// <summary>
        /// A null password throws NullReferenceException because ToString is called on it; UserName
        /// and Password are left null.
        /// </summary>
        public DmsCredential( string domain, string userName, IEncryptedString password, string path )
        {
            DmsMappings = new List<DmsMapping>()
                          {
                              new DmsMapping
                              {
                                  Path = path,
                                  Domain = domain,
                                  MappedUserName = userName,
                                  EncryptedPassword = password.ToString()
                              }
                          };
            DefaultDomain = domain;
        }

        /// <summary>
        /// Copies only the mappings, and by reference, so the copy and other share the same list;
        /// all other members keep their defaults.
        /// </summary>
        protected DmsCredential( DmsCredential other )
        {
            DmsMappings = other.DmsMappings;
        }

        [DataMember]
        public string DmsRepositoryName { get; set; }
        /// <summary>
        /// Returns false both for a null list and for an empty one.
        /// </summary>
        public bool HasDmsMapping()
        {
            return DmsMappings != null && DmsMappings.Count > 0;
        }
    }
}
