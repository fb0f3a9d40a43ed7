/*
 * Asks for comments by the task process instance id, not by the task instance id.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class GetTaskCommentsRequest
    {
        [JsonProperty("taskProcessInstanceId")]
        public int TaskProcessInstanceId { get; set; }
    }
}
