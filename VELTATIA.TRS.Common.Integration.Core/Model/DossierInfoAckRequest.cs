/*
 * Holds the acknowledgement status text, sent as the JSON field status inside dossierInfo.
 */
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class DossierInfoAckRequest 
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
