/*
 * Reference identifier and type pair that names a dossier in JSON requests.
 */
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class DossierIdentificationInfo
    {
        [JsonProperty("referenceIdentifier")]
        public string ReferenceIdentifier { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Returns only ReferenceIdentifier, so logs and interpolated strings omit Type and show
        /// nothing when the identifier is null.
        /// </summary>
        public override string ToString()
        {
            return ReferenceIdentifier;
        }
    }
}
