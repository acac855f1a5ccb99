/*
 * Describes where a dossier's files are stored: a repository type and name, a remote repository
 * name, Sp365 domain, site and list names, a Dms value and a volume. Every field is a string
 * mapped to a camel-case JSON name, and DossierDetail.Repositories holds an array of these.
 */
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class DossierRepository
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("repositoryName")]
        public string RepositoryName { get; set; }

        [JsonProperty("remoteRepositoryName")]
        public string RemoteRepositoryName { get; set; }

        [JsonProperty("sp365Domain")]
        public string Sp365Domain { get; set; }

        [JsonProperty("sp365SiteName")]
        public string Sp365SiteName { get; set; }

        [JsonProperty("sp365ListName")]
        public string Sp365ListName { get; set; }

        [JsonProperty("dms")]
        public string Dms { get; set; }

        [JsonProperty("volume")]
        public string Volume { get; set; }
    }
}
