/*
 * Carries a server reply as two JSON strings, the payload and the session info.
 */
using Newtonsoft.Json;

namespace LanteRex.Core.Models
{
    public class ResponseModel
    {
        [JsonProperty("payload")]
        public string Payload { get; set; }
        [JsonProperty("sessionInfo")]
        public string SessionInfo { get; set; }
    }
}
