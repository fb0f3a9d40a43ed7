/*
 * Selects one task by its MyTaskInfo.TaskInstanceId to get the task's full details.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class GetTaskDetailsRequest
    {
        [JsonProperty("taskInstanceId")]
        public int TaskInstanceId { get; set; }
    }
}
