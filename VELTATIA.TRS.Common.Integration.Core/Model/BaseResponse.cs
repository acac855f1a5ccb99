/*
 * Carries an integer status and a text message, mapped to the JSON fields status and message.
 */
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class BaseResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
